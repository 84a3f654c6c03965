<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Apps.IOTDeviceSystem.DeviceFiles" %>
