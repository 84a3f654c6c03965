<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="page2.aspx.cs" Inherits="IxriRa.CMS.Web.pump.page2" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>表組狀態與用電比例</title>
    <style>
        body { font-family: sans-serif; }
        table { border-collapse: collapse; margin-bottom: 16px; }
        th, td { border: 1px solid #999; padding: 3px 8px; text-align: right; }
        th { text-align: left; }
        .bar { display: inline-block; width: 95px; height: 24px; border: 1px solid #999; vertical-align: middle; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
            <asp:Timer ID="Timer1" runat="server" Interval="900000" OnTick="Timer1_Tick" />
            <asp:Timer ID="Timer2" runat="server" Interval="60000" OnTick="Timer2_Tick" />
            <h2>表組狀態與用電比例</h2>
            <p>更新時間：<asp:Label ID="Labelupdt" runat="server" />
                <asp:LinkButton ID="lbup" runat="server" OnClick="lbup_click">數據更新</asp:LinkButton></p>
            <p>今日尖峰用電比例 <span class="bar"><asp:Image ID="todaypsnbar" runat="server" ImageUrl="img/bar.png" Visible="false" /></span>
                昨日尖峰用電比例 <span class="bar"><asp:Image ID="yesdpsnbar" runat="server" ImageUrl="img/bar.png" Visible="false" /></span></p>
            <p>今日用電占總錶：熱泵 <asp:Label ID="psn1" runat="server" /> %，插座 <asp:Label ID="psn2" runat="server" /> %，電燈 <asp:Label ID="psn3" runat="server" /> %</p>
            <table>
                <tr><th>狀態燈</th><th>電錶</th><th>今日用電(kWh)</th><th>今日電費(元)</th></tr>
                <tr><td><asp:Image ID="meter1" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>台電總錶</th><td><asp:Label ID="tkwh1" runat="server" Text="0.00" /></td><td><asp:Label ID="nt1" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter2" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>熱泵電錶</th><td><asp:Label ID="tkwh2" runat="server" Text="0.00" /></td><td><asp:Label ID="nt2" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter3" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 1F</th><td><asp:Label ID="tkwh3" runat="server" Text="0.00" /></td><td><asp:Label ID="nt3" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter4" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 2F</th><td><asp:Label ID="tkwh4" runat="server" Text="0.00" /></td><td><asp:Label ID="nt4" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter5" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 3F</th><td><asp:Label ID="tkwh5" runat="server" Text="0.00" /></td><td><asp:Label ID="nt5" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter6" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 4F</th><td><asp:Label ID="tkwh6" runat="server" Text="0.00" /></td><td><asp:Label ID="nt6" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter7" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 5F</th><td><asp:Label ID="tkwh7" runat="server" Text="0.00" /></td><td><asp:Label ID="nt7" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter8" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座 6F</th><td><asp:Label ID="tkwh8" runat="server" Text="0.00" /></td><td><asp:Label ID="nt8" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter9" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>插座總電(110V)</th><td><asp:Label ID="tkwh9" runat="server" Text="0.00" /></td><td><asp:Label ID="nt9" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter11" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 1F</th><td><asp:Label ID="tkwh10" runat="server" Text="0.00" /></td><td><asp:Label ID="nt10" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter12" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 2F</th><td><asp:Label ID="tkwh11" runat="server" Text="0.00" /></td><td><asp:Label ID="nt11" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter13" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 3F</th><td><asp:Label ID="tkwh12" runat="server" Text="0.00" /></td><td><asp:Label ID="nt12" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter14" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 4F</th><td><asp:Label ID="tkwh13" runat="server" Text="0.00" /></td><td><asp:Label ID="nt13" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter15" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 5F</th><td><asp:Label ID="tkwh14" runat="server" Text="0.00" /></td><td><asp:Label ID="nt14" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter16" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈 6F</th><td><asp:Label ID="tkwh15" runat="server" Text="0.00" /></td><td><asp:Label ID="nt15" runat="server" /></td></tr>
                <tr><td><asp:Image ID="meter17" runat="server" ImageUrl="img/meter.png" Width="16" Height="16" /></td><th>電燈總電(220V)</th><td><asp:Label ID="tkwh16" runat="server" Text="0.00" /></td><td><asp:Label ID="nt16" runat="server" /></td></tr>
            </table>
            </ContentTemplate>
        </asp:UpdatePanel>
    </form>
</body>
</html>
