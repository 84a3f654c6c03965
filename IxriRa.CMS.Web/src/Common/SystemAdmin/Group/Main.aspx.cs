/*
 * On first load, finds the root folder row in the apps table chosen by the IOTMenu setting and
 * keeps its ident and name for the page. Postbacks skip the lookup.
 */
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;

using MySql.Data.MySqlClient;
using IxriRa.CMS.Kernel.DataAccess;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Group
{
    public partial class Main : Base.PageBase
    {
        public Main() { this.UsingExtjs = true; }

        protected int RootFolderIdent { get; set; }

        protected string RootFolderName { get; set; }


        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                string tableName = "system_apps";
                // Only the exact string "1" switches tables. A missing setting keeps system_apps.
                if (WebConfigurationManager.AppSettings["IOTMenu"] == "1")
                    tableName = "system_IOT_apps";

                // The root is a folder row that is its own parent (Ident equals ParentIdent). Only
                // the first such row is read.
                using (MySqlDataReader reader = SqlHelper.ExecuteReader("Select * From " + tableName + " Where Ident=ParentIdent And IsFolder=1", false))
                {
                    // When no row matches, RootFolderIdent stays 0 and RootFolderName stays null.
                    if (reader.Read())
                    {
                        // int.Parse throws if the Ident column holds non-integer text.
                        RootFolderIdent = int.Parse(reader["Ident"].ToString());
                        RootFolderName = reader["Name"].ToString();
                    }
                }
            }
        }
    }
}
