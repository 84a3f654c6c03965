<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DBAccess.aspx.cs" Inherits="IxriRa.CMS.Web.Sample.DBAccess" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>DBAccess</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
