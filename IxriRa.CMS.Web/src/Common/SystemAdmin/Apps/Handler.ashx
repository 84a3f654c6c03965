<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Common.SystemAdmin.Apps.Handler" %>
