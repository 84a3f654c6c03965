<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Common.SystemAdmin.Group.Handler" %>
