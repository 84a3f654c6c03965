/*
 * Reads every row of system_device_Mifare whose State is 1 and sends the rows back as a JSON file
 * download. The JSON text is built by hand, not by a serializer, in the form
 * {"success":true,"data":[...]}. Each row becomes one object whose ID joins the ID and SubID
 * columns with an underscore.
 */
namespace IxriRa.CMS.Web.Apps.Common.DMZ
{
    using System;
    using IxriRa.CMS.Web.Common.Base;
    using MySql.Data.MySqlClient;
    using System.Web;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Common;
    /// <summary>
    /// 取得已建檔悠遊卡資料
    /// </summary>
    public class GetMifare : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            try
            {

                String sb = "";
                String SubData = "";

                using (MySqlDataReader mr = SqlHelper.ExecuteReader("SELECT * FROM system_device_Mifare where State = 1", false))
                {
                    while (mr.Read())
                    {
                        // Every object gets a leading comma so rows can simply be appended in the
                        // loop; for example, ID 3, SubID 1 and Mifare M give
                        // ,{"ID":"3_1","Mifare":"M"}.
                        SubData += ",{\"ID\":\"" + mr["ID"].ToString() + "_" + mr["SubID"].ToString() 
                            + "\",\"Mifare\":\"" + mr["Mifare"].ToString() + "\"}";
                    }
                }

                if (!String.IsNullOrEmpty(SubData))
                {
                    if (SubData.StartsWith(","))
                    {
                        // Drops the one leading comma left by the first row. With no rows SubData
                        // stays empty, so data becomes [].
                        SubData = SubData.Substring(1, SubData.Length - 1);
                    }
                }

                sb = "{ \"success\":true,\"data\":[" + SubData + "]}";

                try
                {
                    // Buffering plus Clear discards anything written earlier, so only the JSON
                    // body is sent. Content-Disposition makes browsers save the body as
                    // pmatable.json. Response.End stops the request by throwing
                    // ThreadAbortException, which the surrounding catch receives.
                    context.Response.Buffer = true;
                    context.Response.Clear();
                    context.Response.ContentType = "application/json";
                    context.Response.AddHeader("Content-Disposition", "attachment;filename=pmatable.json;");
                    context.Response.Write(sb);
                    context.Response.Flush();
                    context.Response.End();
                }
                catch
                { }
            }
            catch (Exception ex)
            {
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
}
