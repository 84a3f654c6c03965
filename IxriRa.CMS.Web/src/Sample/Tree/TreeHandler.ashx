<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Sample.Tree.TreeHandler" %>
