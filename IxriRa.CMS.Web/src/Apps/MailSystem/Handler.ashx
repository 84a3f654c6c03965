<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Apps.MailSystem.Handler" %>
