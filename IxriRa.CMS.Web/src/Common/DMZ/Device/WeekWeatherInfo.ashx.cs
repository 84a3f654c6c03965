/*
 * Passes the caller's query string to OpenWeatherMap's daily forecast service, adding a seven-day
 * count and JSON mode, and returns its reply body unchanged and uncached.
 */
namespace IxriRa.CMS.Web.Common.DMZ.Device
{
    using System;
    using System.Web;
    using System.IO;
    using System.Net;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Extensions;

    #region 返回一周的天气情况
    /// <summary>
    /// 返回一周的天气情况
    /// </summary>
    public class WeekWeatherInfo : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            context.Response.ContentType = "application/json";
            try
            {
                // Url.Query includes the leading "?", so the added parameters follow the caller's
                // own, e.g. "?q=Paris" becomes "?q=Paris&cnt=7&mode=json".
                string requestUrl = "http://api.openweathermap.org/data/2.5/forecast/daily" + context.Request.Url.Query + "&cnt=7&mode=json";
                var request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Method = "GET";
                using (var response = request.GetResponse())
                {
                    context.Response.Write(new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a non-success HTTP status, which GetResponse raises as a
                // WebException, returns 502 with an empty body.
                context.Response.StatusCode = 502;
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
    #endregion
}
