<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="page1.aspx.cs" Inherits="IxriRa.CMS.Web.pump.page1" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>用電與電費</title>
    <style>
        body { font-family: sans-serif; }
        table { border-collapse: collapse; margin-bottom: 16px; }
        th, td { border: 1px solid #999; padding: 3px 8px; text-align: right; }
        th { text-align: left; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="900000" OnTick="Timer1_Tick" />
            <asp:Timer ID="Timer2" runat="server" Interval="60000" OnTick="Timer2_Tick" />
            <h2>用電與電費</h2>
            <p>更新時間：<asp:Label ID="Labelupdt" runat="server" />
                <asp:LinkButton ID="lbup" runat="server" OnClick="lbup_click">數據更新</asp:LinkButton></p>
            <table>
                <tr><th>電錶</th><th>今日用電(kWh)</th><th>今日電費(元)</th><th>較昨日全日(元)</th><th>本月用電(kWh)</th><th>上月用電(kWh)</th></tr>
                <tr><th>台電總錶</th><td><asp:Label ID="tkwh1" runat="server" Text="0.00" /></td><td><asp:Label ID="nt1" runat="server" /></td><td><asp:Label ID="ar1" runat="server" /><asp:Label ID="ntl1" runat="server" /></td><td><asp:Label ID="tmkwh1" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh1" runat="server" Text="0.00" /></td></tr>
                <tr><th>熱泵電錶</th><td><asp:Label ID="tkwh2" runat="server" Text="0.00" /></td><td><asp:Label ID="nt2" runat="server" /></td><td><asp:Label ID="ar2" runat="server" /><asp:Label ID="ntl2" runat="server" /></td><td><asp:Label ID="tmkwh2" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh2" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座總電(110V)</th><td><asp:Label ID="tkwh3" runat="server" Text="0.00" /></td><td><asp:Label ID="nt3" runat="server" /></td><td><asp:Label ID="ar3" runat="server" /><asp:Label ID="ntl3" runat="server" /></td><td><asp:Label ID="tmkwh3" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh3" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 1F</th><td><asp:Label ID="tkwh4" runat="server" Text="0.00" /></td><td><asp:Label ID="nt4" runat="server" /></td><td><asp:Label ID="ar4" runat="server" /><asp:Label ID="ntl4" runat="server" /></td><td><asp:Label ID="tmkwh4" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh4" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 2F</th><td><asp:Label ID="tkwh5" runat="server" Text="0.00" /></td><td><asp:Label ID="nt5" runat="server" /></td><td><asp:Label ID="ar5" runat="server" /><asp:Label ID="ntl5" runat="server" /></td><td><asp:Label ID="tmkwh5" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh5" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 3F</th><td><asp:Label ID="tkwh6" runat="server" Text="0.00" /></td><td><asp:Label ID="nt6" runat="server" /></td><td><asp:Label ID="ar6" runat="server" /><asp:Label ID="ntl6" runat="server" /></td><td><asp:Label ID="tmkwh6" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh6" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 4F</th><td><asp:Label ID="tkwh7" runat="server" Text="0.00" /></td><td><asp:Label ID="nt7" runat="server" /></td><td><asp:Label ID="ar7" runat="server" /><asp:Label ID="ntl7" runat="server" /></td><td><asp:Label ID="tmkwh7" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh7" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 5F</th><td><asp:Label ID="tkwh8" runat="server" Text="0.00" /></td><td><asp:Label ID="nt8" runat="server" /></td><td><asp:Label ID="ar8" runat="server" /><asp:Label ID="ntl8" runat="server" /></td><td><asp:Label ID="tmkwh8" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh8" runat="server" Text="0.00" /></td></tr>
                <tr><th>插座 6F</th><td><asp:Label ID="tkwh9" runat="server" Text="0.00" /></td><td><asp:Label ID="nt9" runat="server" /></td><td><asp:Label ID="ar9" runat="server" /><asp:Label ID="ntl9" runat="server" /></td><td><asp:Label ID="tmkwh9" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh9" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈總電(220V)</th><td><asp:Label ID="tkwh10" runat="server" Text="0.00" /></td><td><asp:Label ID="nt10" runat="server" /></td><td><asp:Label ID="ar10" runat="server" /><asp:Label ID="ntl10" runat="server" /></td><td><asp:Label ID="tmkwh10" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh10" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 1F</th><td><asp:Label ID="tkwh11" runat="server" Text="0.00" /></td><td><asp:Label ID="nt11" runat="server" /></td><td><asp:Label ID="ar11" runat="server" /><asp:Label ID="ntl11" runat="server" /></td><td><asp:Label ID="tmkwh11" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh11" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 2F</th><td><asp:Label ID="tkwh12" runat="server" Text="0.00" /></td><td><asp:Label ID="nt12" runat="server" /></td><td><asp:Label ID="ar12" runat="server" /><asp:Label ID="ntl12" runat="server" /></td><td><asp:Label ID="tmkwh12" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh12" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 3F</th><td><asp:Label ID="tkwh13" runat="server" Text="0.00" /></td><td><asp:Label ID="nt13" runat="server" /></td><td><asp:Label ID="ar13" runat="server" /><asp:Label ID="ntl13" runat="server" /></td><td><asp:Label ID="tmkwh13" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh13" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 4F</th><td><asp:Label ID="tkwh14" runat="server" Text="0.00" /></td><td><asp:Label ID="nt14" runat="server" /></td><td><asp:Label ID="ar14" runat="server" /><asp:Label ID="ntl14" runat="server" /></td><td><asp:Label ID="tmkwh14" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh14" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 5F</th><td><asp:Label ID="tkwh15" runat="server" Text="0.00" /></td><td><asp:Label ID="nt15" runat="server" /></td><td><asp:Label ID="ar15" runat="server" /><asp:Label ID="ntl15" runat="server" /></td><td><asp:Label ID="tmkwh15" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh15" runat="server" Text="0.00" /></td></tr>
                <tr><th>電燈 6F</th><td><asp:Label ID="tkwh16" runat="server" Text="0.00" /></td><td><asp:Label ID="nt16" runat="server" /></td><td><asp:Label ID="ar16" runat="server" /><asp:Label ID="ntl16" runat="server" /></td><td><asp:Label ID="tmkwh16" runat="server" Text="0.00" /></td><td><asp:Label ID="bekwh16" runat="server" Text="0.00" /></td></tr>
            </table>
            <h3>異常狀況</h3>
            <table>
                <tr><th>發生時間</th><th>狀態</th><th>處理時間</th><th>處理人員</th></tr>
                <tr><td><asp:Label ID="alarmtime1" runat="server" /></td><td><asp:Label ID="state1" runat="server" /></td><td><asp:Label ID="checktime1" runat="server" /></td><td><asp:Label ID="checker1" runat="server" /></td></tr>
                <tr><td><asp:Label ID="alarmtime2" runat="server" /></td><td><asp:Label ID="state2" runat="server" /></td><td><asp:Label ID="checktime2" runat="server" /></td><td><asp:Label ID="checker2" runat="server" /></td></tr>
                <tr><td><asp:Label ID="alarmtime3" runat="server" /></td><td><asp:Label ID="state3" runat="server" /></td><td><asp:Label ID="checktime3" runat="server" /></td><td><asp:Label ID="checker3" runat="server" /></td></tr>
            </table>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
