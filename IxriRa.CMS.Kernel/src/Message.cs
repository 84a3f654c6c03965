/*
 * Stores an internal message in MySQL, writes it to disk as an .eml file and records who receives
 * it. ProcessLocalMessage does the main work in this order: it cleans the body, inserts or updates
 * the message_detail row, and rewrites the attachment rows through BuildSql. It then expands the
 * TO, CC and BCC lists through ProcessAddress into user idents, queues receiver rows on a
 * background thread when sending, and saves the mail. SendLocalMessage turns a plain
 * comma-separated id list into a MsgInfo and calls ProcessLocalMessage. When configured, it also
 * pushes a new-message notice per group or user through Tools.SendCommandToService.
 */
using System;
using IxriRa.CMS.Kernel.DataAccess;
using IxriRa.CMS.Kernel.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.IO;
using System.Threading;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Kernel.Common
{
    public class Message
    {
        /// <summary>
        /// Send delivers to recipients and files the copy under SENT only when MsgBackup is 1. Save
        /// stores the message as a DRAFT and creates no receiver rows.
        /// </summary>
        public enum EnumMassageAction
        {
            Send = 0,
            Save = 1
        }

        /// <summary>
        /// Input for ProcessLocalMessage. An empty OldIdent creates a new message; any other value
        /// updates that message_detail row. Receiver, CC and BCC hold comma-separated id|type|name
        /// entries, and Attachs holds '|'-separated name:serverName pairs.
        /// </summary>
        public class MsgInfo
        {
            public string OldIdent = "";
            public string FromDMIdent = "";
            public string Receiver = "";
            public string CC = "";
            public string BCC = "";
            public string Content = "";
            public string Subject = "";
            public int Priority = 0;
            public int ReadNotice = 0;
            /// <summary>
            /// Read only when sending: 1 files the message under SENT, and any other value leaves
            /// location empty.
            /// </summary>
            public int MsgBackup = 0;
            public string Attachs = "";
            /// <summary>
            /// Attachments are processed only when this is above zero; a non-empty Attachs alone is
            /// not enough.
            /// </summary>
            public int AttachsCount = 0;
        }

        private static void BuildSql(List<string> attachs, string targetUrl, ref StringBuilder sqlString, ref long attachSize, List<MySqlParameter> parameters)
        {
            // This is the absolute base folder with exactly one trailing separator, so the prefix
            // test below cannot match a sibling folder such as UploadOld.
            string basePath = Path.GetFullPath(HttpContext.Current.Server.MapPath(targetUrl)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (string attach in attachs)
            {
                if (!attach.Equals(""))
                {
                    // Entries are name:serverName. For example, report.pdf:a1b2.pdf gives the
                    // display name report.pdf and the stored file a1b2.pdf. An entry without ':'
                    // throws on index 1.
                    string attachName = attach.Split(':')[0];
                    string attachNameOnServer = attach.Split(':')[1];

                    string pathToUse = Path.GetFullPath(HttpContext.Current.Server.MapPath(targetUrl + "/" + attachNameOnServer));

                    // An entry that resolves outside the base folder, for example through ..
                    // segments, is skipped and gets no row.
                    if (!pathToUse.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    long attachSizeToUse = 0;

                    // Only files present on disk produce a row.
                    if (System.IO.File.Exists(pathToUse))
                    {
                        try
                        {
                            // If reading the length fails, the row is still written, with size 0
                            // and nothing added to attachSize.
                            attachSizeToUse = new FileInfo(pathToUse).Length;
                            attachSize += attachSizeToUse;
                        }
                        catch (Exception Ex) { }

                        // Each file adds two parameters, so the suffix runs 0, 2, 4 and stays
                        // unique within one batch.
                        string index = parameters.Count.ToString();
                        sqlString.Append("INSERT INTO system_attachment (obj_ident,uploader_id,url,file_name,size,md5) VALUES(@MSGIDENT,'',N'" + targetUrl + "',@NAME" + index + ",N'" + attachSizeToUse + "',@FILE" + index + ");");
                        parameters.Add(new MySqlParameter("@NAME" + index, attachName));
                        parameters.Add(new MySqlParameter("@FILE" + index, attachNameOnServer));
                    }
                }
            }
        }

        /// <summary>
        /// Adds each entry of list to the matching recipient collection of message. It records
        /// every matched user Ident in addressList with its type code: TO 1, CC 2, BCC 3. A key
        /// already present keeps its first type, and the caller runs BCC first, so a user in both
        /// BCC and TO stays 3.
        /// </summary>
        private static void ProcessAddress(ref System.Net.Mail.MailMessage message, string option, string list, ref Dictionary<string, int> addressList)
        {
            if (list.Length == 0)
            {
                return;
            }

            int dbType = 0;
            foreach (string item in list.Split(','))
            {
                // Entries are id|type|name, for example 1001|M|Alice; an entry with fewer than
                // three fields throws.
                string userId = item.Split('|')[0];
                string type = item.Split('|')[1];
                string userName = item.Split('|')[2];
                // The display name is written as an RFC 2047 base64 encoded word, so non-ASCII
                // names survive in the header.
                System.Net.Mail.MailAddress ma = new System.Net.Mail.MailAddress(userId + "@mail.local", string.Format("=?UTF-8?B?{0}?=", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName))));
                switch (option)
                {
                    case "TO":
                        dbType = 1;
                        message.To.Add(ma);
                        break;
                    case "CC":
                        dbType = 2;
                        message.CC.Add(ma);
                        break;
                    case "BCC":
                        dbType = 3;
                        message.Bcc.Add(ma);
                        break;
                }

                // The id -1 is recorded under its own key, in addition to whatever the lookup
                // below matches.
                if (userId == "-1")
                {
                    if (!addressList.ContainsKey("-1"))
                    {
                        addressList.Add("-1", dbType);
                    }
                }

                // '#' becomes the SQL LIKE wildcard '%', so 10## matches every user id starting
                // with 10, and each match is added once.
                using (MySqlDataReader msg = SqlHelper.ExecuteReader("Select * From system_user Where Id Like @ID", true, new MySqlParameter("@ID", userId.Replace('#', '%'))))
                {
                    while (msg.Read())
                    {
                        if (!addressList.ContainsKey(msg["Ident"].ToString()))
                        {
                            addressList.Add(msg["Ident"].ToString(), dbType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the message ident: the new auto-increment id for a fresh message, or OldIdent
        /// for an update. Side effects run in this order: the message_detail row, the attachment
        /// rows, the receiver rows on a background thread (sending only), then the .eml file, which
        /// is written for drafts too.
        /// </summary>
        public static string ProcessLocalMessage(MsgInfo msginfo, EnumMassageAction action)
        {
            string msgIdent;

            string oldIdent = msginfo.OldIdent;
            string fromDMIdent = msginfo.FromDMIdent;
            string receiver = msginfo.Receiver;
            string cc = msginfo.CC;
            string bcc = msginfo.BCC;
            string content = msginfo.Content;
            string subject = msginfo.Subject;
            int priority = msginfo.Priority;
            int readNotice = msginfo.ReadNotice;
            int msgBackup = msginfo.MsgBackup;
            string attachs = msginfo.Attachs;
            int attachsCount = msginfo.AttachsCount;

            DateTime dt = DateTime.Now;
            // Line breaks are stripped before the subject goes into the database and the mail
            // header.
            subject = subject.Replace("\r", "").Replace("\n", "");

            string textonlyContent = "";
            string location = "";

            if (action == EnumMassageAction.Send)
            {
                if (subject.Length == 0)
                {
                    // An empty subject becomes the localized NoSubject text in parentheses, so a
                    // sent message never has an empty subject; drafts keep theirs.
                    subject = "(" + System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "NoSubject").ToString() + ")";
                }

                HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();
                hd.LoadHtml(content);

                //清除所有Script
                try
                {
                    // ToList copies the matches first, so nodes can be removed while looping.
                    foreach (var node in hd.DocumentNode.Descendants("script").ToList())
                    {
                        node.Remove();
                    }
                }
                catch(Exception ex) { }

                // content_text gets the plain text of the script-free document, while the original
                // HTML body goes unchanged into the .eml. Drafts store an empty content_text.
                textonlyContent = hd.DocumentNode.InnerText;
                if (msgBackup == 1)
                {
                    // Without backup, location stays empty for a sent message.
                    location = "SENT";
                }
            }
            else
            {
                location = "DRAFT";
            }

            long attachSize = 0;
            StringBuilder attachSql = new StringBuilder();
            List<MySqlParameter> attachParameters = new List<MySqlParameter>();
            if (attachsCount > 0)
            {
                // Attachment files are looked up under /Upload, and the bytes found are added to
                // the message size below.
                BuildSql(attachs.Split('|').ToList(), "/Upload", ref attachSql, ref attachSize, attachParameters);
            }

            string sqlString1 = "";
            if (oldIdent == "")
            {
                sqlString1 = "INSERT INTO message_detail (subject,priority,content_text,attach_count,msg_datetime,size,read_notice,owner_ident,owner_name,location,edit_to,edit_cc,edit_bcc) VALUES(@SUBJECT,@PRIORITY,@CONTENT,@ATTACH,@UTC,@SIZE,@RN,@OWNER,@OWNER_NAME,@LOC,@DTO,@DCC,@DBCC);SELECT LAST_INSERT_ID()";
            }
            else
            {
                // @OLDIDENT is only used by this UPDATE.
                sqlString1 = "UPDATE message_detail SET subject=@SUBJECT,priority=@PRIORITY,content_text=@CONTENT,attach_count=@ATTACH,msg_datetime=@UTC,size=@SIZE,read_notice=@RN,owner_ident=@OWNER,owner_name=@OWNER_NAME,location=@LOC,edit_to=@DTO,edit_cc=@DCC,edit_bcc=@DBCC WHERE msg_ident=@OLDIDENT;";
            }

            string ownerIdent = "", ownerName = "";
            // An empty FromDMIdent sends as the current session user. Otherwise the user with
            // exactly that id becomes the owner, and sysadm is used when no row matches.
            if (fromDMIdent == "")
            {
                ownerIdent = CurrentSession.UserIdent;
                ownerName = CurrentSession.UserName;
            }
            else
            {
                using (MySqlDataReader owner = SqlHelper.ExecuteReader("Select * From system_user Where Id = @ID", true, new MySqlParameter("@ID", fromDMIdent)))
                {
                    while (owner.Read())
                    {
                        ownerIdent = owner["Ident"].ToString();
                        ownerName = owner["Name"].ToString();
                    }
                }
                if (ownerIdent == "")
                {
                    ownerIdent = "sysadm";
                    ownerName = "SYSADM";
                }
            }

            // Size counts body characters plus attachment bytes; for example, a 500-character body
            // and a 2,000-byte file give 2,500.
            MySqlParameter[] myParameters = 
            {
                new MySqlParameter("@SUBJECT", subject),
                new MySqlParameter("@PRIORITY", priority),
                new MySqlParameter("@CONTENT", textonlyContent),
                new MySqlParameter("@ATTACH", attachsCount),
                new MySqlParameter("@UTC", dt),
                new MySqlParameter("@SIZE", content.Length + attachSize),
                new MySqlParameter("@RN", readNotice),
                new MySqlParameter("@OWNER", ownerIdent),
                new MySqlParameter("@OWNER_NAME", ownerName),
                new MySqlParameter("@LOC", location),
                new MySqlParameter("@DTO", receiver),
                new MySqlParameter("@DCC", cc),
                new MySqlParameter("@DBCC", bcc),
                new MySqlParameter("@OLDIDENT", oldIdent)
            };

            if (oldIdent == "")
            {
                // The INSERT batch ends with SELECT LAST_INSERT_ID(), so the scalar is the new
                // row's id.
                msgIdent = SqlHelper.ExecuteScalar(sqlString1, true, myParameters).ToString();
            }
            else
            {
                SqlHelper.ExecuteNonQuery(sqlString1, true, myParameters);
                msgIdent = oldIdent;
            }

            if (attachsCount > 0)
            {
                string attachSql2 = attachSql.ToSafeString();
                if (oldIdent != "")
                {
                    // When editing, the old attachment rows are removed first in the same batch.
                    // This runs even if no file produced an INSERT, so the edited message can end
                    // with no attachment rows.
                    attachSql2 = "DELETE FROM system_attachment WHERE obj_ident=@MSGIDENT;" + attachSql2;
                }

                // Attachment rows key on msg_ plus the ident, for example msg_42, not on the bare
                // ident used elsewhere.
                attachParameters.Add(new MySqlParameter("@MSGIDENT", "msg_" + msgIdent));
                if (attachSql2 != "")
                    SqlHelper.ExecuteNonQuery(attachSql2, true, attachParameters.ToArray());
            }


            System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage();
            mail.From = new System.Net.Mail.MailAddress(ownerIdent + "@mail.local", ownerName);

            Dictionary<string, int> addressList = new Dictionary<string, int>();

            // BCC is processed first and TO last, so a user listed in several fields keeps the
            // type of the earliest.
            ProcessAddress(ref mail, "BCC", bcc, ref addressList);
            ProcessAddress(ref mail, "CC", cc, ref addressList);
            ProcessAddress(ref mail, "TO", receiver, ref addressList);

            if (readNotice == 1)
            {
                // Asks receiving clients to send a read receipt to the sender's address.
                mail.Headers.Add("Disposition-Notification-To", mail.From.Address);
            }
            if (action == EnumMassageAction.Send)
            {
                // Receiver rows are inserted on a separate thread, so they may not exist yet when
                // this method returns. A failure ends the loop and is written to the debug log.
                new Thread(new ThreadStart(delegate
                {
                    try
                    {
                        foreach (var item in addressList)
                        {
                            MySqlParameter[] mp1 = 
                            {
                                new MySqlParameter("@MSGIDENT", msgIdent),
                                new MySqlParameter("@TYPE", item.Value),
                                new MySqlParameter("@DMIDENT", item.Key),
                                new MySqlParameter("@LOC", "INBOX"),
                                new MySqlParameter("@RN", readNotice)
                            };

                            // Every recipient gets an INBOX row keyed by the bare ident, with
                            // address_type 1, 2 or 3.
                            SqlHelper.ExecuteNonQuery("INSERT INTO message_receiver (msg_ident,address_type,user_ident,location,read_notified) VALUES(@MSGIDENT,@TYPE,@DMIDENT,@LOC,@RN)", true, mp1);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tools.WriteDebugLog("ProcessLocalMessage " + msgIdent + ": " + ex.Message);
                    }
                })).Start();
            }

            if (subject == "")
            {
                mail.Subject = "";
            }
            else
            {
                // The subject is stored as a base64 encoded word; only an empty subject, which
                // only a draft can have, is left plain.
                mail.Subject = string.Format("=?UTF-8?B?{0}?=", Convert.ToBase64String(Encoding.UTF8.GetBytes(subject)));
            }
            mail.Body = content;
            // Priority is cast to MailPriority by its numeric value.
            mail.Priority = (System.Net.Mail.MailPriority)priority;
            mail.IsBodyHtml = true;

            // Files go into year/month/day folders without zero padding, so day 5 is folder 5.
            string emlPath = HttpContext.Current.Server.MapPath(@"/Upload/eMessage/MessageEML/" + dt.Year + "/" + dt.Month + "/" + dt.Day);
            if (!Directory.Exists(emlPath))
            {
                Directory.CreateDirectory(emlPath);
            }
            mail.Save(emlPath + @"/" + msgIdent+".eml");

            return msgIdent;
        }

        /// <summary>
        /// Sends a message to a comma-separated list of user ids, where '#' works as a wildcard,
        /// and returns the new ident. Only ids matching at least one user are kept. Each match adds
        /// one id|M|name entry, so a pattern matching three users adds three entries and appears
        /// three times in sendList.
        /// </summary>
        public static string SendLocalMessage(string fromDMIdent, string receiver, string subject, string body, int priority, int readNotice)
        {
            List<string> userList = new List<string>();

            List<string> sendList = new List<string>();

            {
                foreach (string item in receiver.Split(','))
                {
                    // The pattern stays in the entry, so ProcessAddress repeats the same LIKE
                    // lookup to collect idents.
                    using (MySqlDataReader user = SqlHelper.ExecuteReader("Select Name From system_user Where Id Like @ID", false, new MySqlParameter("@ID", item.Replace('#', '%'))))
                    {
                        while (user.Read())
                        {
                            userList.Add(item + "|M|" + user["Name"].ToString());
                            sendList.Add(item);
                        }
                    }
                }
            }

            //将发件人列表排序，先群发，然后部门，再然后个人
            sendList.Sort();

            MsgInfo message = new MsgInfo();
            {
                message.OldIdent = "";
                message.FromDMIdent = fromDMIdent;
                message.Receiver = String.Join(",", userList.ToArray());
                message.CC = "";
                message.BCC = "";
                message.Content = body;
                message.Subject = subject;
                message.Priority = priority;
                message.ReadNotice = readNotice;
                message.MsgBackup = 0;
                message.Attachs = "";
                message.AttachsCount = 0;
            }
            // CC, BCC and attachments are empty and MsgBackup is 0, so the sent message gets an
            // empty location.
            string msgIdent = ProcessLocalMessage(message, EnumMassageAction.Send);

            //发送通告
            if (WebConfigurationManager.AppSettings["TargetSystem"] == "1")
            {
                // Notices go out once per group prefix. Sorted ids 10##, 1001, 1002, 20## send to
                // 10## (lastSendTo becomes 10), skip 1001 and 1002 because they start with 10,
                // then send to 20##. This relies on a group id sorting before its members, and the
                // starting value # skips ids that begin with #.
                string lastSendTo = "#";

                foreach (string send in sendList)
                {
                    // A bare # sends one notice and stops the loop, so no other notices follow.
                    if (send == "#")
                    {
                        new Thread(new ThreadStart(delegate
                        {
                            try
                            {
                                // The command joins with @ the text NewMsgWithContent, the target
                                // padded to eight characters with # (10## becomes 10######), the
                                // base64 subject, the ident and the raw body.
                                Tools.SendCommandToService("NewMsgWithContent@" + send.PadRight(8, '#') + "@" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(subject)) + "@" + msgIdent + "@" + body, 0);
                            }
                            catch (Exception Ex) { }
                        })).Start();
                        break;
                    }
                    else
                    {
                        if (!send.StartsWith(lastSendTo))
                        {
                            lastSendTo = send.Replace("#", "");

                            new Thread(new ThreadStart(delegate
                            {
                                try
                                {
                                    Tools.SendCommandToService("NewMsgWithContent@" + send.PadRight(8, '#') + "@" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(subject)) + "@" + msgIdent + "@" + body, 0);
                                }
                                catch (Exception Ex) { }
                            })).Start();

                            // Waits 300 ms after starting each notice thread before moving on.
                            Thread.Sleep(300);
                        }
                    }
                }
            }

            return msgIdent;
        }
    }
}
