<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="singlemode.aspx.cs" Inherits="IxriRa.CMS.Web.Apps.Common.DMZ.singlemode" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>單機系統模式</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:RadioButtonList ID="IsAllow" runat="server">
            <asp:ListItem Value="Y" />
            <asp:ListItem Value="N" />
        </asp:RadioButtonList>
        <asp:Button ID="ButtonSave" runat="server" Text="儲存" OnClick="ButtonSave_click" />
    </form>
</body>
</html>
