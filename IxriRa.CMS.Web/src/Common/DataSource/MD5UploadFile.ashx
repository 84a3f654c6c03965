<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Common.DataSource.UPHandler" %>
