/*
 * Holds the signed-in user's identity and role flags in the ASP.NET session and reads them back
 * through typed static getters. SignIn checks credentials against the database, and on success
 * Fill writes the five keys the getters read. Before that, or outside a request, the getters yield
 * empty strings and false. GetLanguage resolves a language from session, then application state,
 * then the SystemLanguage setting.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Kernel.DataAccess;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Kernel
{
    /// <summary>
    /// 目前登入者的資訊，存於 Session；SignIn 驗證帳號密碼後填入。
    /// </summary>
    public static class CurrentSession
    {
        /// <summary>
        /// Returns null when there is no current request or the request has no session, so the
        /// getters never throw for lack of context.
        /// </summary>
        private static object Get(string key)
        {
            HttpContext context = HttpContext.Current;
            return (context == null || context.Session == null) ? null : context.Session[key];
        }

        public static string UserIdent { get { return (Get("UserIdent") ?? "").ToString(); } }

        public static string UserID { get { return (Get("UserID") ?? "").ToString(); } }

        public static string UserName { get { return (Get("UserName") ?? "").ToString(); } }

        /// <summary>
        /// The as-cast makes a missing key or a non-bool value read as false instead of throwing.
        /// </summary>
        public static bool IsSYSADM { get { return Get("IsSYSADM") as bool? == true; } }

        public static bool IsAdmin { get { return Get("IsAdmin") as bool? == true; } }

        /// <summary>
        /// 使用者的語系：Session 的語系，否則為 Application["UserLanguage"] (Global 依 SystemLanguage 設定)
        /// </summary>
        public static LanguageEnum GetLanguage()
        {
            object language = Get("UserLanguage");
            if (language == null && HttpContext.Current != null)
                language = HttpContext.Current.Application["UserLanguage"];
            // The stored object is unboxed as int, so it must be a boxed int or an int-based enum.
            // With nothing stored in either place, the server language is used.
            return language == null ? GetLanguage(LanguageEnum.Server) : (LanguageEnum)(int)language;
        }

        /// <summary>
        /// LanguageEnum.Server 取得伺服器語系 (設定 SystemLanguage，網站外也可用)，其他值原樣傳回
        /// </summary>
        public static LanguageEnum GetLanguage(LanguageEnum language)
        {
            if (language != LanguageEnum.Server)
                return language;
            int systemLanguage;
            // A missing or non-numeric setting falls back to zh_TW, while a number such as 1 is
            // cast straight to the enum without a range check.
            return int.TryParse(WebConfigurationManager.AppSettings["SystemLanguage"], out systemLanguage) ? (LanguageEnum)systemLanguage : LanguageEnum.zh_TW;
        }

        /// <summary>
        /// 登入：sysadm 比對 system_setting 的 SYSADM_PWD，其他使用者比對 system_user 的 Password (皆以 EncryptDecrypt.Encrypt 儲存)。
        /// 群組 Admins 或 PowerAdmins 的成員為管理者。成功時填入 Session。
        /// </summary>
        public static bool SignIn(string id, string password)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password))
                return false;
            // Encryption is deterministic, so the input is encrypted and compared with the stored
            // ciphertext, and nothing is ever decrypted.
            string encrypted = EncryptDecrypt.Encrypt(password);
            // Requires a current request with session state, because both branches write to this
            // session.
            HttpSessionState session = HttpContext.Current.Session;

            // The id sysadm always takes this branch, so system_user is never consulted for it.
            if (id == "sysadm")
            {
                object stored = SqlHelper.ExecuteScalar("Select Value From system_setting Where Name='SYSADM_PWD'");
                if (stored == null || stored.ToString() != encrypted)
                    return false;
                Fill(session, "sysadm", "sysadm", "SYSADM", true, true);
                return true;
            }

            using (MySqlDataReader user = SqlHelper.ExecuteReader("Select Ident,Id,Name From system_user Where Id=@Id And Password=@Password", false,
                new MySqlParameter("@Id", id), new MySqlParameter("@Password", encrypted)))
            {
                // No row covers both an unknown id and a wrong password, and the caller cannot
                // tell them apart.
                if (!user.Read())
                    return false;
                string ident = user["Ident"].ToString();
                // Runs while the user reader is still open, and SqlHelper gives it its own
                // connection.
                bool isAdmin = Convert.ToInt32(SqlHelper.ExecuteScalar("Select Count(*) From system_user_group UG,system_group G Where UG.GroupIdent=G.Ident And UG.UserIdent=@Ident And G.Id IN ('Admins','PowerAdmins')", false,
                    new MySqlParameter("@Ident", ident))) > 0;
                Fill(session, ident, user["Id"].ToString(), user["Name"].ToString(), false, isAdmin);
                return true;
            }
        }

        /// <summary>
        /// Overwrites all five keys, so a sign-in replaces any earlier user in the same session.
        /// </summary>
        private static void Fill(HttpSessionState session, string ident, string id, string name, bool isSysadm, bool isAdmin)
        {
            session["UserIdent"] = ident;
            session["UserID"] = id;
            session["UserName"] = name;
            session["IsSYSADM"] = isSysadm;
            session["IsAdmin"] = isAdmin;
        }
    }
}
