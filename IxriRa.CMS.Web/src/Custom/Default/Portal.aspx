<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Portal.aspx.cs" Inherits="IxriRa.CMS.Web.Custom.Default.Portal" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>入口</title>
</head>
<body>
    <script type="text/javascript">
        // 登入者與功能選單的根目錄 (與 Apps/Main 相同：自己是自己上層的資料夾)
        var portalUserName = '<%= HttpUtility.JavaScriptStringEncode(IxriRa.CMS.Kernel.CurrentSession.UserName) %>';
        var portalMenuRoot = '<%= IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteScalar("Select Ident From " + (System.Web.Configuration.WebConfigurationManager.AppSettings["IOTMenu"] == "1" ? "system_IOT_apps" : "system_apps") + " Where Ident=ParentIdent And IsFolder=1", false) %>';
    </script>
    <form id="form1" runat="server"></form>
</body>
</html>
