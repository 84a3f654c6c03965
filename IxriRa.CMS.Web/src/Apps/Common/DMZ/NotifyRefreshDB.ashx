<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Apps.Common.DMZ.NotifyRefreshDB" %>
