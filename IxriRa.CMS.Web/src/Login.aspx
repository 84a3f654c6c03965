<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Login.aspx.cs" Inherits="IxriRa.CMS.Web.Login" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>登入</title>
</head>
<body>
    <form method="post" action="Login.aspx">
        <p>帳號 <input type="text" name="Id" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["Id"] ?? "") %>" /></p>
        <p>密碼 <input type="password" name="Password" /></p>
        <p><input type="submit" value="登入" /> <span id="message"><%= Message %></span></p>
    </form>
</body>
</html>
