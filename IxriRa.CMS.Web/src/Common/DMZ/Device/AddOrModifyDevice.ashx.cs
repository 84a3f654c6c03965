/*
 * Accepts a file posted by a registered device. For the "ehomesetting" option it reads the file as
 * JSON describing a gateway and its scenes, then rebuilds that house's gateway, scene and
 * scene-device rows. The caller's address is first looked up in system_device_tree, and the
 * matching row also supplies the house ID that keys every write. ProcessRequest deserializes the
 * JSON into the nested private classes, replaces the gateway row and deletes the house's old
 * scenes and their devices. It then inserts each scene and hands its three device lists to
 * ParserDevice2DB. A service is told processing started before these writes and told it ended
 * afterwards, on success and on failure alike.
 */
namespace IxriRa.CMS.Web.Common.DMZ.Device
{
    using System;
    using System.Web;
    using System.IO;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Common;
    using MySql.Data.MySqlClient;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    using Kernel;
    /// <summary>
    /// 上传文件接口
    /// </summary>
    public class UploadFile : IHttpHandler
    {
        /// <summary>
        /// Root of the uploaded JSON, holding the gateway's own identity plus one entry per scene;
        /// JavaScriptSerializer fills these properties from keys of the same names.
        /// </summary>
        private class FeibitGateway
        {
            public FeibitInfo FeibitInfo { get; set; }

            public List<FeibitContent> content { get; set; }
        }
        /// <summary>
        /// Gateway identity stored in ehome_gateway; this IP comes from the JSON and is not the
        /// caller address used to find the house.
        /// </summary>
        private class FeibitInfo
        {
            public string IP { get; set; }

            public string SNID { get; set; }
        }
        /// <summary>
        /// One scene; sceneModeIndex is stored as both the scene Ident and its Sort value, and the
        /// three link lists are saved the same way.
        /// </summary>
        private class FeibitContent
        {
            public string sceneModeIndex { get; set; }

            public string sceneModeName { get; set; }

            public List<FeibitDevice> lightingLink { get; set; }

            public List<FeibitDevice> switchingLink { get; set; }

            public List<FeibitDevice> curtainLink { get; set; }
        }
        private class FeibitDevice
        {
            /// <summary>
            /// Every field arrives as a string; only deviceType, shortAddr, endPoint, lineState,
            /// switchState, color and action are read when saving.
            /// </summary>
            public string deviceType { get; set; }
            public string shortAddr { get; set; }
            public string endPoint { get; set; }
            public string name { get; set; }
            public string lineState { get; set; }
            public string switchState { get; set; }
            public string color { get; set; }
            public string deviceId { get; set; }
            public string action { get; set; }
        }
        /// <summary>
        /// 将Stream转换成byte[]
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] ReadFully(Stream input)
        {
            // Copies the stream into memory in 16 KB chunks until Read returns 0; for a 40 KB
            // stream the reads return 16, 16 and 8 KB, then 0, giving a 40 KB array.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// 将设备信息解析到数据中
        /// </summary>
        /// <param name="SceneIdent">场景ID</param>
        /// <param name="HouseID">房间ID</param>
        /// <param name="deviceList">设备详细信息</param>
        private void ParserDevice2DB(string SceneIdent, string HouseID, List<FeibitDevice> deviceList)
        {
            // Inserts one ehome_scene_device row for each device whose action is "1"; other
            // actions add nothing. A null list throws here, outside the per-device try, so that
            // error reaches the caller.
            foreach (FeibitDevice deviceItem in deviceList)
            {
                // The device key joins short address and endpoint, e.g. "1A2B" and "1" give
                // "1A2B_1".
                string DeviceId = deviceItem.shortAddr + "_" + deviceItem.endPoint;

                // A failure on one device, such as a null action or a rejected insert, is
                // swallowed so the remaining devices are still saved.
                try
                {
                    // switchState is stored as SettingStatus1, color as SettingStatus2, lineState
                    // as Online, and SettingStatus3 is always empty.
                    if (deviceItem.action.Equals("1"))
                    {
                        //添加新设备
                        SqlHelper.ExecuteNonQuery("Insert Into ehome_scene_device (SceneIdent,DeviceId,DeviceType,SettingStatus1,SettingStatus2,SettingStatus3,Online) Values(@SceneIdent,@DeviceId,@DeviceType,@SettingStatus1,@SettingStatus2,'',@Online)", false,
                            new MySqlParameter[]
                            {
                                new MySqlParameter("@SceneIdent", SceneIdent),
                                new MySqlParameter("@DeviceId", DeviceId),
                                new MySqlParameter("@DeviceType", deviceItem.deviceType),
                                new MySqlParameter("@SettingStatus1", deviceItem.switchState),
                                new MySqlParameter("@SettingStatus2", deviceItem.color),
                                new MySqlParameter("@Online", deviceItem.lineState)
                            });
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }
        /// <summary>
        /// 执行上传请求
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // Requests from the local machine skip the registration check; any other address must
            // have a row in system_device_tree.
            string IP = context.Request.ServerVariables["REMOTE_ADDR"].ToString();
            if (IP != "127.0.0.1" && IP != "localhost" && IP != "::1")
            {
                using (MySqlDataReader dr = SqlHelper.ExecuteReader("Select * From system_device_tree Where IP=@IP", false, new MySqlParameter[] { new MySqlParameter("@IP", IP) }))
                {
                    if (!dr.Read())
                    {
                        context.Response.Write("非法IP！");
                        // Response.End stops the request here, so an unregistered caller never
                        // reaches the upload handling.
                        context.Response.End();
                    }
                }
            }

            string option = context.Request["option"].ToLower();

            try
            {
                // The message of this exception becomes the response body through the outer catch.
                if (context.Request.Files.Count == 0)
                    throw new ApplicationException("file is empty. please upload something more substantial！");

                var postedFile = context.Request.Files[0];
                if (postedFile != null)
                {
                    StreamReader sr = new StreamReader(postedFile.InputStream);
                    string HouseID = "";
                    // The house ID is the ID of the system_device_tree row for the caller's
                    // address; every table written below is keyed by it.
                    HouseID = SqlHelper.ExecuteScalar("Select ID From system_device_tree Where IP=@IP", false, new MySqlParameter[] { new MySqlParameter("@IP", IP) }).ToString();

                    // Options are compared in lower case, and an unknown option writes nothing.
                    switch (option)
                    { 
                        case "ehomesetting":
                            string SavePath = HouseID;

                            try
                            {
                                // Marks the house as being processed before any rows change; the
                                // matching "N" message is sent on both success and failure.
                                Tools.SendCommandToService("ProcessingScene@Y@" + SavePath, 0);

                                string JsonCode = sr.ReadToEnd();
                                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                                FeibitGateway FBGateway = javaScriptSerializer.Deserialize<FeibitGateway>(JsonCode);

                                // Delete followed by insert replaces the gateway row for this
                                // house and gateway IP; the insert supplies values by column
                                // position, ending with the constant 1.
                                SqlHelper.ExecuteNonQuery("Delete From ehome_gateway Where HouseID=@HouseID And IP=@GatewayIP;Insert Into ehome_gateway Values(@HouseID,@GatewayIP,@SNID,1)", false,
                                    new MySqlParameter[]
                                    {
                                        new MySqlParameter("@HouseID", SavePath),
                                        new MySqlParameter("@GatewayIP", FBGateway.FeibitInfo.IP),
                                        new MySqlParameter("@SNID", FBGateway.FeibitInfo.SNID)
                                    });
                                // Scene devices are deleted first because their subquery finds the
                                // house's scene idents in ehome_scene, which the second statement
                                // then empties.
                                SqlHelper.ExecuteNonQuery("Delete From ehome_scene_device Where SceneIdent IN (Select Ident From ehome_scene Where HouseID=@HouseID);Delete From ehome_scene Where HouseID=@HouseID;", false,
                                    new MySqlParameter[] { new MySqlParameter("@HouseID", SavePath) });

                                // A null content list throws here and is handled by the catch
                                // below like any other failure.
                                foreach (FeibitContent fbContent in FBGateway.content)
                                {
                                    //新增场景
                                    string SceneIdent = fbContent.sceneModeIndex;
                                    SqlHelper.ExecuteNonQuery("Insert Into ehome_scene (Ident,HouseID,Name,Sort) Values(@Ident,@HouseID,@Name,@Sort);", false,
                                        new MySqlParameter[]
                                        {
                                            new MySqlParameter("@Ident", fbContent.sceneModeIndex),
                                            new MySqlParameter("@HouseID", SavePath),
                                            new MySqlParameter("@Name", fbContent.sceneModeName),
                                            new MySqlParameter("@Sort", fbContent.sceneModeIndex)
                                        });
                                    //解析到数据
                                    ParserDevice2DB(SceneIdent, SavePath, fbContent.lightingLink);
                                    // The lighting, switching and curtain lists all go into the
                                    // same table under the same scene ident.
                                    ParserDevice2DB(SceneIdent, SavePath, fbContent.switchingLink);
                                    ParserDevice2DB(SceneIdent, SavePath, fbContent.curtainLink);
                                }

                                Tools.SendCommandToService("ProcessingScene@N@" + SavePath, 0);
                            }
                            catch (Exception ex)
                            {
                                // Processing is reported as ended even after a failure; the
                                // exception then moves on to the outer catch, whose message is
                                // written instead of SUCCESS.
                                Tools.SendCommandToService("ProcessingScene@N@" + SavePath, 0);
                                throw;
                            }
                            context.Response.Write("SUCCESS");
                            break;
                        // These options only acknowledge the upload; the file is not read.
                        case "rootconfig":
                            context.Response.Write("SUCCESS");
                            break;
                        case "cardlog":
                            context.Response.Write("SUCCESS");
                            break;
                        case "test":
                            // Writes the upload to a fixed file; a failed delete, such as when the
                            // file is missing, is ignored and SaveAs still runs.
                            string strPath = "C:\\cms_file.txt";
                            try
                            {
                                File.Delete(strPath);
                            }
                            catch(Exception ex)
                            { }
                            postedFile.SaveAs(strPath);
                            context.Response.Write("SUCCESS");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above returns only the exception message as the body.
                context.Response.Write(ex.Message);
            }
        }

      

        /// <summary>
        /// 是否可用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // Returning false makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }
    }
}
