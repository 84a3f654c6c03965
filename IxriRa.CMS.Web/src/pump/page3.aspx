<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="page3.aspx.cs" Inherits="IxriRa.CMS.Web.pump.page3" EnableEventValidation="false" %>
<%-- Event validation off: Mono's RadioButton validates whatever its group posts, so choosing the plain "每分" radio beside optday would fail. --%>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>用電趨勢</title>
    <style>
        body { font-family: sans-serif; }
        .chart { height: 320px; width: 1100px; margin-bottom: 16px; }
    </style>
    <script src="../lib/node_modules/chart.js/dist/chart.umd.js"></script>
    <script src="pump-charts.js"></script>
    <script>
        // ASP.NET AJAX calls pageLoad after the first load and after every partial postback.
        function pageLoad() {
            pumpChart('chart2', 'GetChartData2', 'bar', ['尖峰', '半尖峰', '離峰']);
            var f = [1, 2, 3, 4].map(function (i) { return document.getElementById('CheckBox' + i).checked ? '1' : '0'; }).join('');
            var names = f == '0010' ? ['插座2F', '插座3F', '插座4F', '插座5F', '插座6F', '插座總電', '插座1F']
                : f == '0001' ? ['電燈1F', '電燈2F', '電燈3F', '電燈4F', '電燈5F', '電燈6F', '電燈總電']
                : ['台電總錶', '熱泵電錶', '插座總電', '電燈總電'].map(function (n, i) { return f[i] == '1' ? n : null; });
            pumpChart('chart3', 'GetChartData3', 'line', names);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="900000" OnTick="Timer1_Tick" />
            <h2>用電趨勢</h2>
            <p>更新時間：<asp:Label ID="Labelupdt" runat="server" />
                <asp:LinkButton ID="lbup" runat="server" OnClick="lbup_click">數據更新</asp:LinkButton></p>
            <p>日期：<asp:Label ID="Labeldate" runat="server" />
                <asp:LinkButton ID="lbc" runat="server" OnClick="lbc_click">選擇日期</asp:LinkButton></p>
            <asp:Calendar ID="Calendar1" runat="server" OnSelectionChanged="Calendar1_SelectionChanged" OnDayRender="Calendar1_DayRender" />
            <p>逐時用電：
                <asp:CheckBox ID="CheckBox1" runat="server" Text="台電總錶" AutoPostBack="true" OnCheckedChanged="Check_Clicked" />
                <asp:CheckBox ID="CheckBox2" runat="server" Text="熱泵電錶" AutoPostBack="true" OnCheckedChanged="Check_Clicked" />
                <asp:CheckBox ID="CheckBox3" runat="server" Text="插座電錶" AutoPostBack="true" OnCheckedChanged="Check_Clicked" />
                <asp:CheckBox ID="CheckBox4" runat="server" Text="電燈電錶" AutoPostBack="true" OnCheckedChanged="Check_Clicked" /></p>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p>匯出：<asp:RadioButton ID="optday" runat="server" GroupName="export" Text="每日（一個月）" Checked="true" />
            <label><input type="radio" name="export" value="minute" />每分（七天）</label>
            <asp:LinkButton ID="lbexport" runat="server" OnClick="lbexport_click">匯出 CSV</asp:LinkButton></p>
        <h3>各電錶時段用電 (kWh)</h3>
        <div class="chart"><canvas id="chart2"></canvas></div>
        <h3>逐時用電 (kWh)</h3>
        <div class="chart"><canvas id="chart3"></canvas></div>
    </form>
</body>
</html>
