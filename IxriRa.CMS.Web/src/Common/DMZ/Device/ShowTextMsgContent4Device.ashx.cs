/*
 * Writes the Content of a message_post row, passed through HtmlTool.ToPlainText, for the message
 * named by msgID.
 */
namespace IxriRa.CMS.Web.Common.DMZ.Device
{
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Extensions;
    using IxriRa.CMS.Web.Apps.Post;
    using MySql.Data.MySqlClient;
    using System;
    using System.Web;

    /// <summary>
    /// 显示消息内容
    /// </summary>
    public class ShowTextMsgContent4Device : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string msgID = context.Request["msgID"];

                using (MySqlDataReader dr = SqlHelper.ExecuteReader("Select Subject,Content,MsgType,ImgContent,ImgContentType From message_post Where Ident=@Ident", false, new MySqlParameter[] { new MySqlParameter("@Ident", msgID) }))
                {
                    // When no row matches, the body stays empty.
                    if (dr.Read())
                    {
                        context.Response.Write(HtmlTool.ToPlainText(dr["Content"].ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors also produce an empty body, but with the default status, unlike the 500
                // returned by ShowMsgContent4Device.
                context.Response.Write("");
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
