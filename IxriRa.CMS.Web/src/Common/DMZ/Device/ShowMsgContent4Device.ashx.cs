/*
 * Returns a stored message_post row, chosen by msgID, for display on a device. HTML messages (type
 * 1) are rewritten so every link opens a new window, and they may be prefixed with a root font
 * size. Image messages (type 2) are written as raw bytes with their stored content type. A missing
 * row or any other type leaves an empty 200 response, and any exception gives an empty 500
 * response.
 */
namespace IxriRa.CMS.Web.Common.DMZ.Device
{
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Extensions;
    using IxriRa.CMS.Web.Apps.Post;
    using HtmlAgilityPack;
    using MySql.Data.MySqlClient;
    using System;
    using System.Web;

    /// <summary>
    /// 显示消息内容
    /// </summary>
    public class ShowMsgContent4Device : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string msgID = context.Request["msgID"];
                string fontSize = context.Request["fontSize"];

                using (MySqlDataReader dr = SqlHelper.ExecuteReader("Select Subject,Content,MsgType,ImgContent,ImgContentType From message_post Where Ident=@Ident", false, new MySqlParameter[] { new MySqlParameter("@Ident", msgID) }))
                {
                    if (dr.Read())
                    {
                        switch (dr["MsgType"].ToString())
                        {
                            case "1"://图文消息
                                HtmlAgilityPack.HtmlDocument htmlDocument = new HtmlAgilityPack.HtmlDocument();
                                htmlDocument.LoadHtml(dr["Content"].ToString());

                                // SelectNodes returns null, not an empty collection, when no
                                // anchor with href exists, which is why it is checked.
                                var aNodes = htmlDocument.DocumentNode.SelectNodes("//a[@href]");
                                if (aNodes != null)
                                {
                                    foreach (HtmlNode item in aNodes)
                                    {
                                        // An existing target value is overwritten, so every link
                                        // opens in a new window.
                                        if (item.Attributes["target"] == null)
                                            item.Attributes.Add("target", "_blank");
                                        else
                                            item.Attributes["target"].Value = "_blank";
                                    }
                                }

                                if (fontSize.IsNullOrWhitespace())
                                    context.Response.Write(htmlDocument.DocumentNode.OuterHtml);
                                else
                                {
                                    // A fontSize of "18" yields html{font-size:18px;}, and the
                                    // second rule makes font elements inherit that size. A
                                    // non-numeric value throws and ends in the 500 below.
                                    string preStyle = "<style>html{font-size:" + Convert.ToDouble(fontSize) + "px;}html font{font-size:inherit;}</style>";
                                    context.Response.Write(preStyle + htmlDocument.DocumentNode.OuterHtml);
                                }

                                break;
                            case "2": //图片消息
                                context.Response.ContentType = dr["ImgContentType"].ToString();
                                // ImgContent is cast straight to a byte array, so the column must
                                // hold binary data.
                                byte[] buff = (byte[])dr["ImgContent"];
                                context.Response.BinaryWrite(buff);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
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
