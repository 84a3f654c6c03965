/*
 * Saves an uploaded file in /Upload, named by the lowercase hex MD5 of its content, and writes
 * that name back as plain text, so identical uploads are stored only once. Session state is
 * enabled but not read here.
 */
namespace IxriRa.CMS.Web.Common.DataSource
{
    using System;
    using System.Web;
    using IxriRa.CMS.Kernel.Common;
    using System.IO;
    using System.Security.Cryptography;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel;
    using IxriRa.CMS.Kernel.Extensions;
    using MySql.Data.MySqlClient;

    #region 上传处理类
    /// <summary>
    /// UPHandler 的摘要说明
    /// </summary>
    public class UPHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Both a missing file and an empty file produce an empty body.
            if (context.Request.Files.Count == 0)
            {
                context.Response.Write("");
                return;
            }

            var postedFile = context.Request.Files[0];
            if (postedFile.ContentLength > 0)
            {
                string AppPath = context.Server.MapPath("/Upload");
                using (var md5 = MD5.Create())
                {
                    // BitConverter gives pairs such as "9E-10-…"; removing the dashes and
                    // lowercasing yields a 32-character name such as "9e10…".
                    string fileName = BitConverter.ToString(md5.ComputeHash(postedFile.InputStream)).Replace("-", "").ToLower();
                    string fullFileName = AppPath + "\\" + fileName;
                    bool needSave = true;
                    // If the folder is missing it is created and the file is always saved;
                    // otherwise an existing file with the same hash is kept and the upload is not
                    // written.
                    if (Directory.Exists(AppPath))
                    {
                        if (File.Exists(fullFileName))
                        {
                            needSave = false;
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(AppPath);
                    }

                    if (needSave)
                    {
                        postedFile.SaveAs(fullFileName);
                    }
                    context.Response.Write(fileName);
                }
            }
            else
            {
                context.Response.Write("");
            }
        }
    }
    #endregion
}
