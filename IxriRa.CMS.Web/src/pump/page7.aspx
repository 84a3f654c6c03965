<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="page7.aspx.cs" Inherits="IxriRa.CMS.Web.pump.page7" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>每日 COP</title>
    <style>
        body { font-family: sans-serif; }
        .chart { height: 320px; width: 1100px; }
        .unit img { width: 32px; height: 32px; vertical-align: middle; }
    </style>
    <script src="../lib/node_modules/chart.js/dist/chart.umd.js"></script>
    <script src="pump-charts.js"></script>
    <script>
        // ASP.NET AJAX calls pageLoad after the first load and after every partial postback.
        function pageLoad() { pumpChart('chart', 'GetChartData2', 'line', ['COP']); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="10000" OnTick="Timer1_Tick" />
            <asp:Timer ID="Timer2" runat="server" Interval="60000" OnTick="Timer2_Tick" />
            <h2>每日 COP</h2>
            <p><asp:Label ID="Labelyyyy" runat="server" /> 年 <asp:Label ID="LabelMM2" runat="server" /> 月 <asp:Label ID="Labeldd" runat="server" /> 日
                星期<asp:Label ID="Labelddd" runat="server" />
                <asp:Label ID="LabelHH" runat="server" />:<asp:Label ID="Labelmm" runat="server" />:<asp:Label ID="Labelss" runat="server" /></p>
            <p class="unit">機組一 <asp:Image ID="pcst1" runat="server" ImageUrl="img/pcst.png" /><asp:Image ID="pcst1s" runat="server" ImageUrl="img/pcsts.png" />
                機組二 <asp:Image ID="pcst2" runat="server" ImageUrl="img/pcst.png" /><asp:Image ID="pcst2s" runat="server" ImageUrl="img/pcsts.png" />
                警報 <asp:Image ID="alarm1" runat="server" ImageUrl="img/alarm.png" /><asp:Image ID="alarm2" runat="server" ImageUrl="img/alarm.png" /></p>
            <p>COP　今日 <asp:Label ID="coptoday" runat="server" />　昨日 <asp:Label ID="copysday" runat="server" />　本月 <asp:Label ID="copthism" runat="server" />　上月 <asp:Label ID="copbefm" runat="server" /></p>
            <p><asp:LinkButton ID="datestart" runat="server" OnClick="datestart_click">設為起始</asp:LinkButton>
                <asp:LinkButton ID="dateend" runat="server" OnClick="dateend_click">設為結束</asp:LinkButton></p>
            </ContentTemplate>
        </asp:UpdatePanel>
        <p>起：<asp:DropDownList ID="DropDownList1" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Index1_Changed" /> 年
            <asp:DropDownList ID="DropDownList2" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Index1_Changed" /> 月
            <asp:DropDownList ID="DropDownList3" runat="server" /> 日</p>
        <p>迄：<asp:DropDownList ID="DropDownList6" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Index2_Changed" /> 年
            <asp:DropDownList ID="DropDownList7" runat="server" AutoPostBack="true" OnSelectedIndexChanged="Index2_Changed" /> 月
            <asp:DropDownList ID="DropDownList8" runat="server" /> 日</p>
        <asp:Calendar ID="Calendar1" runat="server" OnSelectionChanged="Selection_Change" />
        <p>區間 <asp:ImageButton ID="ss1" runat="server" ImageUrl="img/50.png" Width="48" Height="20" OnClick="lbee_click" />
            即時 <asp:ImageButton ID="ss2" runat="server" ImageUrl="img/41.png" Width="48" Height="20" OnClick="lbqq_click" />
            <asp:LinkButton ID="lbexport" runat="server" OnClick="lbexport_click">匯出 CSV</asp:LinkButton></p>
        <div class="chart"><canvas id="chart"></canvas></div>
    </form>
</body>
</html>
