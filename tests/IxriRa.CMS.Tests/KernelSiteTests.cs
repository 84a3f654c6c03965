/*
 * Runs sign-in, local messaging and debug logging through a live site and its database. Tests seed
 * users with AddUser and sign in through Site. Message calls go to a probe handler that the
 * constructor copies into the site's tests-probe folder. Checks cover the resulting rows, the .eml
 * file written under Upload, and the card service log. Delivery to receivers runs after the
 * request returns, so those rows are polled with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IxriRa.CMS.Kernel.Common;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>
    /// Sign-in, Message and the debug log, as the site runs them (Message through a probe handler copied into the site).
    /// </summary>
    public class KernelSiteTests : IDisposable
    {
        /// <summary>
        /// The site's source folder: the probe is copied under it, and attachments and .eml files
        /// are looked for under its Upload folder.
        /// </summary>
        static readonly string SiteDir = Path.Combine(Env.Root, "IxriRa.CMS.Web", "src");
        static readonly string ProbeDir = Path.Combine(SiteDir, "tests-probe");
        /// <summary>
        /// One signed-in session per test instance, disposed with the class instance.
        /// </summary>
        readonly Site site = new Site();

        public KernelSiteTests()
        {
            Directory.CreateDirectory(ProbeDir);
            // The probe is copied before every test with overwrite on, so the site always serves
            // the current probe.
            File.Copy(Path.Combine(Env.Root, "tests", "IxriRa.CMS.Tests", "Probe", "MessageProbe.ashx"), Path.Combine(ProbeDir, "MessageProbe.ashx"), true);
        }

        public void Dispose() { site.Dispose(); }

        /// <summary>A user of system_user with the password stored as the site stores it, optionally in a group.</summary>
        static string AddUser(string id, string name, string password, string groupId = null)
        {
            // Any earlier row for this id is removed first, so reruns don't hit a duplicate id.
            Db.Exec("Delete From system_user Where Id=@p0", id);
            // The password is stored through EncryptDecrypt.Encrypt, the form the site keeps it
            // in.
            Db.Exec("Insert Into system_user (Id,Name,Password) Values(@p0,@p1,@p2)", id, name, EncryptDecrypt.Encrypt(password));
            // Ident is read back after the insert; message and group rows refer to users by it.
            string ident = Db.Scalar("Select Ident From system_user Where Id=@p0", id).ToString();
            if (groupId != null)
                Db.Exec("Insert Into system_user_group (UserIdent,GroupIdent) Select @p0,Ident From system_group Where Id=@p1", ident, groupId);
            return ident;
        }

        /// <summary>
        /// The probe answers with the id of the message it handled, trimmed of surrounding
        /// whitespace.
        /// </summary>
        string Probe(Dictionary<string, string> form) { return site.Post("/tests-probe/MessageProbe.ashx", form).Trim(); }

        [Fact]
        public void SignInReachesThePortalOfEachRoleAndRefusesAWrongPassword()
        {
            AddUser("admin01", "Admin One", "pw-admin", "Admins");
            AddUser("user01", "User One", "pw-user", "Users");

            // Each role is told apart by the portal script its landing page loads. Separate Site
            // instances keep their sessions apart.
            Assert.Contains("JS/SysadmPortal.js", site.SignIn("sysadm", "sysadm"));
            using (var admin = new Site()) Assert.Contains("JS/AdminPortal.js", admin.SignIn("admin01", "pw-admin"));
            using (var user = new Site()) Assert.Contains("JS/UserPortal.js", user.SignIn("user01", "pw-user"));
            using (var stranger = new Site())
            {
                // A wrong password and an empty one both get the same error text.
                Assert.Contains("帳號或密碼錯誤", stranger.SignIn("user01", "wrong"));
                Assert.Contains("帳號或密碼錯誤", stranger.SignIn("sysadm", ""));
            }
        }

        [Fact]
        public void ProcessLocalMessageSendsToEveryReceiverAndWritesTheEml()
        {
            string ident = AddUser("msg01", "Receiver", "pw");
            // The first attachment is named by its stored key inside Upload. The second points
            // outside with "../" and must be dropped.
            File.WriteAllText(Path.Combine(SiteDir, "Upload", "att-md5-1"), "attached");
            site.SignIn("sysadm", "sysadm");

            string msg = Probe(new Dictionary<string, string> {
                { "call", "process" }, { "to", "msg01|M|Receiver" }, { "subject", "" },
                { "body", "<p>hello<script>alert(1)</script></p>" }, { "attachs", "a.txt:att-md5-1|b.txt:../Web.config" } });

            Assert.Equal("SENT", Db.Scalar("Select location From message_detail Where msg_ident=@p0", msg));
            // An empty subject is stored as the placeholder (無主旨).
            Assert.Equal("(無主旨)", Db.Scalar("Select subject From message_detail Where msg_ident=@p0", msg));
            // The markup and the script element are both stripped, leaving only "hello".
            Assert.Equal("hello", Db.Scalar("Select content_text From message_detail Where msg_ident=@p0", msg));
            Assert.Equal("sysadm", Db.Scalar("Select owner_ident From message_detail Where msg_ident=@p0", msg));
            // Only the attachment inside /Upload is kept.
            Assert.Equal("a.txt", Db.Scalar("Select GROUP_CONCAT(file_name) From system_attachment Where obj_ident=@p0", "msg_" + msg));
            // Receivers are written after the request returns, so the count is polled rather than
            // read once.
            Assert.True(WaitFor(() => Convert.ToInt32(Db.Scalar("Select Count(*) From message_receiver Where msg_ident=@p0 And user_ident=@p1 And location='INBOX'", msg, ident)) == 1));
            DateTime now = DateTime.Now;
            // The .eml file goes in year/month/day folders with unpadded numbers, taken from the
            // clock at the time of the check.
            string eml = Path.Combine(SiteDir, "Upload", "eMessage", "MessageEML", now.Year.ToString(), now.Month.ToString(), now.Day.ToString(), msg + ".eml");
            // The receiver's address is built from the user id at mail.local.
            Assert.Contains("msg01@mail.local", File.ReadAllText(eml));
        }

        [Fact]
        public void ProcessLocalMessageSavesADraftWithoutReceivers()
        {
            AddUser("msg02", "Receiver", "pw");
            site.SignIn("sysadm", "sysadm");

            // "save" stores the message as a draft.
            string msg = Probe(new Dictionary<string, string> { { "call", "save" }, { "to", "msg02|M|Receiver" }, { "subject", "draft" }, { "body", "<b>x</b>" } });

            Assert.Equal("DRAFT", Db.Scalar("Select location From message_detail Where msg_ident=@p0", msg));
            Assert.Equal("draft", Db.Scalar("Select subject From message_detail Where msg_ident=@p0", msg));
            // The pause gives any background delivery time to run before the check that no
            // receivers were written.
            Thread.Sleep(1000);
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("Select Count(*) From message_receiver Where msg_ident=@p0", msg)));
        }

        [Fact]
        public void SendLocalMessageResolvesPatternsAndAnnouncesTheMessage()
        {
            string a = AddUser("0901A001", "A", "pw"), b = AddUser("0901A002", "B", "pw");
            AddUser("0902A001", "C", "pw");
            site.SignIn("sysadm", "sysadm");

            // The pattern "0901####" matches the two users whose ids start with 0901, but not
            // 0902A001. The sender is given by id and stored as its Ident.
            string msg = Probe(new Dictionary<string, string> { { "call", "send" }, { "from", "0901A001" }, { "to", "0901####" }, { "subject", "notice" }, { "body", "body" } });

            Assert.Equal(a, Db.Scalar("Select owner_ident From message_detail Where msg_ident=@p0", msg).ToString());
            Assert.True(WaitFor(() => Db.Scalar("Select GROUP_CONCAT(user_ident Order By user_ident) From message_receiver Where msg_ident=@p0", msg)?.ToString() == a + "," + b));
            string expected = "NewMsgWithContent@0901####@" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("notice")) + "@" + msg + "@body";
            // The card service is told NewMsgWithContent@pattern@base64(UTF-8 subject)@message
            // id@body.
            Assert.NotNull(Env.WaitForLog("card", line => line == expected));
            DateTime now = DateTime.Now;
            string eml = Path.Combine(SiteDir, "Upload", "eMessage", "MessageEML", now.Year.ToString(), now.Month.ToString(), now.Day.ToString(), msg + ".eml");
            // The Subject header is written as RFC 2047 B-encoded UTF-8.
            Assert.Contains("Subject: =?UTF-8?B?" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("notice")) + "?=", File.ReadAllText(eml));
        }

        [Fact]
        public void WriteDebugLogAddsARow()
        {
            // A fresh Guid makes the row unique, so exactly one match means this call added it.
            string info = "debug " + Guid.NewGuid();
            Tools.WriteDebugLog(info);
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("Select Count(*) From system_debug_log Where LogInfo=@p0", info)));
        }

        [Fact]
        public void SqlHelperCommitsATransactionOnlyWhenTheWholeCallSucceeds()
        {
            string name = "trans " + Guid.NewGuid();
            var value = new MySql.Data.MySqlClient.MySqlParameter("@Name", name);
            // Both statements run in one transaction. The second names a table that doesn't exist,
            // so the call throws and the first insert must be rolled back.
            Assert.ThrowsAny<Exception>(() => IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteNonQuery("Insert Into Table1 (Name) Values(@Name);Insert Into no_such_table Values(1)", true, value));
            Assert.Equal(0L, Convert.ToInt64(Db.Scalar("Select Count(*) From Table1 Where Name=@p0", name)));

            // The same parameter object is reused for a single statement, which commits.
            IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteNonQuery("Insert Into Table1 (Name) Values(@Name)", true, value);
            Assert.Equal(1L, Convert.ToInt64(Db.Scalar("Select Count(*) From Table1 Where Name=@p0", name)));
        }

        static bool WaitFor(Func<bool> condition)
        {
            // Checks first, then sleeps 100 ms, for up to 50 tries (about 5 s). Returns false if
            // the condition never holds.
            for (int i = 0; i < 50; i++)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
