<%@ WebHandler Language="C#" Class="IxriRa.CMS.Web.Common.DMZ.Device.WeekWeatherInfo" %>
