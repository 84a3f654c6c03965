namespace IxriRa.CMS.Web.Apps.IOTDeviceSystem
{
    using IxriRa.CMS.Kernel.DataAccess;
    using MySql.Data.MySqlClient;
    using System;
    using System.Web;

    public class DeviceFiles : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            bool failed = false;
            string action = context.Request["ACTION"];
            string fileName = context.Request["FILENAME"];
            if (action.ToLower() == "delete")
            {
                try
                {
                    SqlHelper.ExecuteNonQuery ("Delete From iot_device_files where filename =@filename", false, new MySqlParameter[] { new MySqlParameter("@filename", fileName) });
                }
                catch (Exception)
                {
                    failed = true;
                }
            }
            if (action.ToLower() == "modify")
            {
                try
                {
                    string sql = "REPLACE INTO iot_device_files(filename, content) VALUES(@filename, LOAD_FILE(@filename))";
                    SqlHelper.ExecuteNonQuery(sql, false, new MySqlParameter[] { new MySqlParameter("@filename", fileName) });
                }
                catch (Exception)
                {
                    failed = true;
                }
            }
            if (failed)
            {
                context.Response.Write("{\"success\":false}");
            }
            else
            {
                context.Response.Write("{\"success\":true}");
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
