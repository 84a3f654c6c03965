/*
 * Returns the stored weather from the first row of weather_info as a JSON object with city, pm25,
 * forecast data and update time, and marks the response as not cacheable.
 */
namespace IxriRa.CMS.Web.Common.DMZ.Device
{
    using System;
    using System.Web;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Extensions;

    #region 获取实时天气
    /// <summary>
    /// 返回实时天气
    /// </summary>
    public class WeatherInfo : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
            context.Response.ContentType = "application/json";

            using (MySql.Data.MySqlClient.MySqlDataReader dr = SqlHelper.ExecuteReader("Select * From weather_info"))
            {
                if (dr.Read())
                {
                    DateTime dtUpdate = DateTime.Parse(dr["UpdateDateTime"].ToString());
                    // Openweathermap is inserted without quotes, so the column must already hold
                    // JSON; the update time is rewritten in the form yyyy/MM/dd HH:mm:ss.
                    context.Response.Write("{\"cityName\":\"" + dr["CityName"] + "\",\"pm25\":\"" + dr["Aqicn"] + "\",\"openweathermap\":" + dr["Openweathermap"] + ",\"updateTime\":\"" + dtUpdate.ToString("yyyy/MM/dd HH:mm:ss") + "\"}");
                }
            }
            // With no row the body stays empty; Response.End finishes the request in either case.
            context.Response.End();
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
