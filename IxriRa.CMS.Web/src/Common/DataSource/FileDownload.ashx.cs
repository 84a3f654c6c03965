/*
 * Sends stored attachments from system_attachment as downloads. Each file lives on disk under its
 * row's url folder, named by its md5 value, and the download takes its name from file_name. A
 * file_ident of "*" bundles every attachment matching obj_ident and uploader_id into one zip built
 * in a per-user temporary folder. Any other value downloads the single row with that ident.
 * Session state is enabled so CurrentSession can be read when choosing the temporary folder.
 */
namespace IxriRa.CMS.Web.Common.DataSource
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.SessionState;
    using IxriRa.CMS.Kernel;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Extensions;
    using ICSharpCode.SharpZipLib.Zip;
    using MySql.Data.MySqlClient;

    /// <summary>
    /// FileDownload 的摘要说明
    /// </summary>
    public class FileDownload4MD5 : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// 是否可用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 执行文件下载
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string fileIdent = context.Request["file_ident"];
                //如果请求的是zip文件
                if (fileIdent == "*")
                {
                    string obj_ident = context.Request["obj_ident"];
                    string uploader_id = context.Request["uploader_id"];

                    // Both filters must be present; otherwise nothing is written.
                    if (!string.IsNullOrEmpty(obj_ident) && !string.IsNullOrEmpty(uploader_id))
                    {
                        using (var dr = SqlHelper.ExecuteReader("SELECT * FROM system_attachment WHERE obj_ident=@obj_ident AND uploader_id=@uploader_id", false,
                            new MySqlParameter[]
                            {
                                new MySqlParameter("@obj_ident", obj_ident),
                                new MySqlParameter("@uploader_id", uploader_id)
                            }))
                        {
                            if (dr.Read())
                            {
                                FastZip fz = new FastZip();
                                string AppPath;
                                // The sysadmin uses one shared folder, and every other user gets a
                                // folder named by UserIdent, so two zip requests from the same
                                // user use the same folder.
                                if (CurrentSession.IsSYSADM)
                                    AppPath = context.Server.MapPath("/Upload/DwonloadTemp/Sysadm/");
                                else
                                    AppPath = context.Server.MapPath("/Upload/DwonloadTemp/" + CurrentSession.UserIdent + "/");
                                // The zip name is a yyyyMMddHHmmss timestamp, an underscore and
                                // obj_ident.
                                string zipFile = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + obj_ident + ".zip";
                                string ActiviteZipFileName = AppPath + zipFile;
                                if (Directory.Exists(AppPath))
                                {
                                    // Clearing the whole folder removes earlier zips and copies,
                                    // so only this request's files are zipped.
                                    Directory.Delete(AppPath, true);//先删除目录
                                }
                                Directory.CreateDirectory(AppPath + "Files");
                                // A do-while is used because the check above has already read the
                                // first row.
                                do
                                {
                                    string _serverPath = context.Server.MapPath(dr["url"] + "/" + dr["md5"]);
                                    string _serverTempPath = AppPath + "Files\\" + dr["file_name"];
                                    // Copies are named after file_name, so when two attachments
                                    // share a file_name only the later copy remains.
                                    File.Copy(_serverPath, _serverTempPath, true);
                                }
                                while (dr.Read());
                                // Zips the Files folder recursively with no file or directory
                                // filter; the zip itself sits outside that folder and is not
                                // included in it.
                                fz.CreateZip(ActiviteZipFileName, AppPath + "Files", true, "", "");
                                DoDownload(ref context, zipFile, ActiviteZipFileName);
                            }
                        }
                    }
                }
                else //否则判断为附件标识编号
                {
                    // Single mode selects one row by ident; when nothing matches, nothing is
                    // written.
                    using (var dr = SqlHelper.ExecuteReader("SELECT file_name,url,md5 FROM system_attachment WHERE ident=@ident", false, new MySqlParameter[] { new MySqlParameter("@ident", fileIdent) }))
                    {
                        if (dr.Read())
                        {
                            string fileName = dr["file_name"].ToSafeString();
                            string md5 = dr["md5"].ToSafeString();
                            DoDownload(ref context, fileName, context.Server.MapPath(dr["url"] + "/" + md5));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 处理下载
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fileName"></param>
        /// <param name="fullPath"></param>
        private void DoDownload(ref HttpContext context, string fileName, string fullPath)
        {
            // Buffering plus Clear drops any output already written, so only the file bytes are
            // sent; the whole file is read into memory at once.
            context.Response.Buffer = true;
            context.Response.Clear();
            context.Response.ContentType = "application/download";
            context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + fileName + ";");
            context.Response.BinaryWrite(File.ReadAllBytes(fullPath));
            context.Response.Flush();
            // End raises a thread abort that reaches the empty catch in ProcessRequest; ASP.NET
            // re-raises it, which ends the request after the file has been sent.
            context.Response.End();
        }
    }
}
