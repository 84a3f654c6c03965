/*
 * On the first load, this finds the root folder of the application tree and exposes its Ident and
 * Name as protected properties. The root is the row whose Ident equals its ParentIdent and whose
 * IsFolder is 1. It reads the same table that the Apps handler uses.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using IxriRa.CMS.Web.Common.Base;
using IxriRa.CMS.Web.Common.Share.Objects;
using MySql.Data.MySqlClient;
using DataAccess = IxriRa.CMS.Kernel.DataAccess.SqlHelper;
using System.Web.Configuration;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Apps
{
    public class Main : PageBase
    {
        protected HtmlForm form1;
        public Main()
        {
            this.UsingExtjs = true;
        }
        protected int RootFolderIdent { get; set; }
        protected String RootFolderName { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                String tableName = "system_apps";
                // The table is chosen the same way as in the handler, so the page and the handler
                // work on the same tree.
                if (WebConfigurationManager.AppSettings["IOTMenu"] == "1")
                {
                    tableName = "system_IOT_apps";
                }
                using (MySqlDataReader dr = DataAccess.ExecuteReader("Select * From " + tableName + " Where Ident=ParentIdent And IsFolder=1", false, new MySqlParameter[0]))
                {
                    // Only the first matching row is used. If no row matches, RootFolderIdent
                    // stays 0 and RootFolderName stays null.
                    if (dr.Read())
                    {
                        this.RootFolderIdent = int.Parse(dr["Ident"].ToString());
                        this.RootFolderName = dr["Name"].ToString();
                    }
                }
            }

        }
    }
}
