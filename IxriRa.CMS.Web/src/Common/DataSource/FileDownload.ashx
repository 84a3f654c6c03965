<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Common.DataSource.FileDownload4MD5" %>
