/*
 * Sample tree page that finds the root folder of SampleTree on its first load and exposes the
 * root's ID and name to the markup. When no root exists yet, it creates one named from the "Root"
 * global resource.
 */
using System;
using IxriRa.CMS.Kernel.DataAccess;
using IxriRa.CMS.Web.Common.Base;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Web.Sample.Tree
{
    public partial class Main : PageBase
    {
        protected int RootFolderID { get; set; }
        protected string RootFolderName { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Set on every load, postbacks included.
            UsingExtjs = true;
            // The root is looked up only on the first load. On postbacks RootFolderID stays 0 and
            // RootFolderName stays null.
            if (!IsPostBack)
            {
                //當樹狀結構表格為空時，自動新增根目錄
                if (
                    int.Parse(
                        SqlHelper.ExecuteScalar("Select Count(*) From SampleTree Where ParentFolderID IS Null").ToString()) ==
                    0)
                {
                    // The root is stored under the localized "Root" text, so its name depends on
                    // the culture at the moment it is created.
                    RootFolderName = GetGlobalResourceObject("CMSResource", "Root").ToString(); 
                    var rootPara = new[]
                    {
                        new MySqlParameter("@FolderName", RootFolderName)
                    };
                    // The insert and LAST_INSERT_ID run in one command, so the new auto-increment
                    // ID comes back as the scalar.
                    RootFolderID = int.Parse(
                        SqlHelper.ExecuteScalar("Insert Into SampleTree (FolderName) Values(@FolderName);SELECT LAST_INSERT_ID()",
                                                false, rootPara)
                            .ToString());
                }
                else
                {
                    using (
                        var dr =
                            SqlHelper.ExecuteReader(
                                "Select FolderID,FolderName From SampleTree Where ParentFolderID IS Null"))
                    {
                        // Only the first root row is read, so if several rows have a null
                        // ParentFolderID, the one the database returns first wins.
                        if (dr.Read())
                        {
                            RootFolderID = int.Parse(dr["FolderID"].ToString());
                            RootFolderName = dr["FolderName"].ToString();
                        }
                    }
                }
            }
        }
    }
}
