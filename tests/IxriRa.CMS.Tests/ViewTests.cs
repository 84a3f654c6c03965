/*
 * Checks that the signed-in Ext JS pages embed the values their server side computes. Each test
 * reads the same values straight from the database or the source Web.config, then searches the
 * returned HTML and script for them. Every test signs in with a fresh Site, so no cookies are
 * shared between tests. The menu table read for the expected root follows the IOTMenu app setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using IxriRa.CMS.Kernel.Common;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>The Ext JS pages over HTTP, signed in: each returns its view with the values its code-behind computed.</summary>
    public class ViewTests
    {
        /// <summary>
        /// Defaults to the sysadm account. The sign-in result is not checked, so a failed sign-in
        /// only shows up in the page assertions that follow.
        /// </summary>
        static Site SignedIn(string id = "sysadm", string password = "sysadm")
        {
            var site = new Site();
            site.SignIn(id, password);
            return site;
        }

        /// <summary>Creates the user anew, with the password stored as the sign-in compares it, in the group with the given Id.</summary>
        static void User(string id, string password, string groupId)
        {
            // The user-group links are deleted first, because the subquery needs the old user row
            // to find them.
            Db.Exec("Delete From system_user_group Where UserIdent IN (Select Ident From system_user Where Id=@p0)", id);
            Db.Exec("Delete From system_user Where Id=@p0", id);
            // The password is stored through EncryptDecrypt.Encrypt, so a later sign-in with the
            // plain text matches it.
            Db.Exec("Insert Into system_user (Id,Name,Password) Values(@p0,@p1,@p2)", id, id + " name", EncryptDecrypt.Encrypt(password));
            // This is a cross join filtered on both Ids: if no group has the given Id, no link row
            // is inserted and the user belongs to no group.
            Db.Exec("Insert Into system_user_group (UserIdent,GroupIdent) Select U.Ident,G.Ident From system_user U,system_group G Where U.Id=@p0 And G.Id=@p1", id, groupId);
        }

        static string AppSetting(string key)
        {
            // Reads Web.config from the source tree under Env.Root on every call. A key that is
            // missing gives null.
            return XDocument.Load(Path.Combine(Env.Root, "IxriRa.CMS.Web", "src", "Web.config")).Descendants("add")
                .Where(a => (string)a.Attribute("key") == key).Select(a => (string)a.Attribute("value")).FirstOrDefault();
        }

        /// <summary>
        /// An IOTMenu value of "1" selects system_IOT_apps; any other value, or a missing key,
        /// selects system_apps.
        /// </summary>
        static string MenuTable { get { return AppSetting("IOTMenu") == "1" ? "system_IOT_apps" : "system_apps"; } }

        /// <summary>The function menu's root: the folder that is its own parent.</summary>
        static object MenuRoot { get { return Db.Scalar("Select Ident From " + MenuTable + " Where Ident=ParentIdent And IsFolder=1"); } }

        /// <summary>
        /// Escapes a database value the way it must appear inside the page's single-quoted script
        /// strings, so names containing quotes still match. A null value throws here.
        /// </summary>
        static string Js(object value) { return HttpUtility.JavaScriptStringEncode(value.ToString()); }

        [Fact]
        public void Portal_carries_the_signed_in_user_and_the_menu_root_for_its_script()
        {
            // Which script each role gets is tested with the sign-in (KernelSiteTests).
            User("viewadmin", "admin pwd", "Admins");
            // The root is read before signing in, and the page must show the same Ident in its
            // script variable.
            object root = MenuRoot;
            using (var site = SignedIn("viewadmin", "admin pwd"))
            {
                string page = site.Get("/Custom/Default/Portal.aspx");
                Assert.Contains("portalMenuRoot = '" + root + "'", page);
                Assert.Contains("portalUserName = 'viewadmin name'", page);
                // Besides the page, the portal's admin script must call the Apps handler's GetTree
                // action.
                Assert.Contains("Apps/Handler.ashx?action=GetTree", site.Get("/Custom/Default/JS/AdminPortal.js"));
            }
        }

        [Fact]
        public void Apps_page_carries_the_menu_root()
        {
            object root = MenuRoot;
            // The root's name is read from the same table, and is compared below through Js
            // because the page escapes it.
            object name = Db.Scalar("Select Name From " + MenuTable + " Where Ident=@p0", root);
            using (var site = SignedIn())
            {
                string page = site.Get("/Common/SystemAdmin/Apps/Main.aspx");
                Assert.Contains("/lib/node_modules/extjs-gpl/build/ext-all.js", page);
                Assert.Contains("rootFolderIdent = '" + root + "'", page);
                Assert.Contains("rootFolderName = '" + Js(name) + "'", page);
            }
        }

        [Fact]
        public void Group_page_carries_the_menu_root_for_the_permission_tree()
        {
            object root = MenuRoot;
            using (var site = SignedIn())
                Assert.Contains("rootFolderIdent = '" + root + "'", site.Get("/Common/SystemAdmin/Group/Main.aspx"));
        }

        [Fact]
        public void Account_page_lists_every_group_as_a_check_box_and_in_the_combo_after_All()
        {
            using (var site = SignedIn())
            {
                string page = site.Get("/Common/SystemAdmin/Account/Main.aspx");
                // The combo list opens with the All entry, whose abbr is -1, before any group.
                Assert.Contains("comboGroups = [{ 'abbr': '-1', 'name': '", page);
                // Group_Concat gives every group Ident as one comma-separated text, for example
                // "1,2,5", which is split back into single Idents.
                foreach (string ident in Db.Scalar("Select Group_Concat(Ident) From system_group").ToString().Split(','))
                {
                    object name = Db.Scalar("Select Name From system_group Where Ident=@p0", ident);
                    // Each group must appear twice: once as a check box labelled with its escaped
                    // name, and once as a combo entry keyed by its Ident.
                    Assert.Contains("{ boxLabel: '" + Js(name) + "', name: 'group', inputValue: '" + ident + "' }", page);
                    Assert.Contains("{ 'abbr': '" + ident + "', 'name': '" + Js(name) + "' }", page);
                }
            }
        }

        [Fact]
        public void Setting_page_carries_the_areas_of_the_system_language_with_the_stored_one_chosen()
        {
            // A SystemLanguage of "0" picks the Area@ZH setting and the taipei list; any other
            // value picks Area@CN and the shanghai list.
            string key = AppSetting("SystemLanguage") == "0" ? "Area@ZH" : "Area@CN";
            object area = Db.Scalar("Select Value From system_setting Where Name=@p0", key);
            using (var site = SignedIn())
            {
                string page = site.Get("/Common/SystemAdmin/Setting/Main.aspx");
                Assert.Contains("areaValue = '" + area + "'", page);
                // Only the first entry of the expected area list is checked, as proof that the
                // list for the right language is present.
                Assert.Contains(key == "Area@ZH" ? "{ \"abbr\": \"taipei\"" : "{ \"abbr\": \"shanghai\"", page);
            }
        }

        [Fact]
        public void Service_log_page_shows_the_newest_log_rows_in_Neptune_unless_for_a_portlet()
        {
            // A unique text lets the assertion find exactly this row among older log rows.
            string info = "view test " + Guid.NewGuid().ToString("N");
            Db.Exec("Insert Into system_debug_log (LogInfo) Values(@p0)", info);
            using (var site = SignedIn())
            {
                string page = site.Get("/Common/SystemAdmin/Utility/WinServiceLog.aspx");
                // The log text is the last element of a script array row, so it is searched for
                // together with the closing "'],".
                Assert.Contains("','" + info + "'],", page);
                Assert.Contains("theme-neptune-all.css", page);
                // Without forPortlet the page links the Neptune theme; with forPortlet=Y it links
                // the classic theme instead.
                Assert.Contains("theme-classic-all.css", site.Get("/Common/SystemAdmin/Utility/WinServiceLog.aspx?forPortlet=Y"));
            }
        }

        [Fact]
        public void Sample_tree_page_carries_its_root_folder()
        {
            using (var site = SignedIn())
            {
                string page = site.Get("/Sample/Tree/Main.aspx");
                // The root folder is the row with no parent. If several rows qualify, Scalar takes
                // the first one the database returns.
                object id = Db.Scalar("Select FolderID From SampleTree Where ParentFolderID IS Null");
                object name = Db.Scalar("Select FolderName From SampleTree Where FolderID=@p0", id);
                Assert.Contains("rootFolderID = '" + id + "'", page);
                Assert.Contains("rootFolderName = '" + Js(name) + "'", page);
            }
        }
    }
}
