/*
 * Handles a request that either deletes a device file row by name or loads a file from the Upload
 * folder into iot_device_files, then answers with a JSON success flag. ACTION picks the branch and
 * is compared in lower case, so any other action writes success without touching the database. A
 * caught exception in either branch makes the answer success false instead of an error page.
 */
namespace IxriRa.CMS.Web.Apps.IOTDeviceSystem
{
    using IxriRa.CMS.Kernel.DataAccess;
    using MySql.Data.MySqlClient;
    using System;
    using System.IO;
    using System.Web;

    public class DeviceFiles : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            // Set only inside the catch blocks, so an unknown action still reports success.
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
                    // The file name is taken inside the site's Upload folder, and the database reads no file outside it.
                    string folder = context.Server.MapPath("/Upload") + Path.DirectorySeparatorChar;
                    string path = Path.GetFullPath(folder + fileName);
                    // The folder ends with a separator, so a name that resolves to the Upload
                    // folder itself or to a sibling such as Upload2 fails this check and is
                    // rejected.
                    if (!path.StartsWith(folder))
                        throw new UnauthorizedAccessException(fileName);
                    string sql = "REPLACE INTO iot_device_files(filename, content) VALUES(@filename, LOAD_FILE(@path))";
                    SqlHelper.ExecuteNonQuery(sql, false, new MySqlParameter[] { new MySqlParameter("@filename", fileName), new MySqlParameter("@path", path) });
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
