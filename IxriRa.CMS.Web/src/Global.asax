<%@ Application Codebehind="Global.asax.cs" Inherits="IxriRa.CMS.Web.Global" Language="C#" %>
