/*
 * On the first load only, this reads every row of system_group and builds two JavaScript
 * array-literal strings, exposed as protected fields. Groups holds one checkbox entry per group:
 * the label is the Name, the field name is 'group', and the value is the Ident. ComboGroups holds
 * abbr/name records and starts with an "All" entry. Each value is JavaScript-string-encoded before
 * it is placed between single quotes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;
using MySql.Data.MySqlClient;
using DataAccess = IxriRa.CMS.Kernel.DataAccess.SqlHelper;
using IxriRa.CMS.Web.Common.Base;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Account
{
    public class Main : PageBase
    {
        protected HtmlForm form1;
        public Main()
        {
            this.UsingExtjs = true;
        }
        protected String ComboGroups = "";
        protected String Groups = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            List<String> tmpGroups = new List<string>();
            List<String> tmpComboGroups = new List<string>();

            // On a postback neither field is rebuilt, so both keep their initial empty strings.
            if (!IsPostBack)
            {
                // Added before any rows, so "All" is always the first combo entry; it uses abbr
                // -1, which no group Ident supplies here.
                tmpComboGroups.Add("{ 'abbr': '-1', 'name': '" + HttpUtility.JavaScriptStringEncode(this.GetGlobalResourceObject("CMSResource", "All").ToString()) + "' }");

                using (MySqlDataReader dr = DataAccess.ExecuteReader("Select * From system_group", false))
                {
                    while (dr.Read())
                    {
                        String groupName = HttpUtility.JavaScriptStringEncode(dr["Name"].ToString());
                        String groupIdent = HttpUtility.JavaScriptStringEncode(dr["Ident"].ToString());
                        tmpGroups.Add("{ boxLabel: '" + groupName + "', name: 'group', inputValue: '" + groupIdent + "' }");
                        tmpComboGroups.Add("{ 'abbr': '" + groupIdent + "', 'name': '" + groupName + "' }");
                    }

                    // Both arrays are assigned only when at least one group exists; with an empty
                    // table both stay "", even though tmpComboGroups already holds the "All"
                    // entry.
                    if (tmpGroups.Count > 0)
                    {
                        Groups = "[" + String.Join(",", tmpGroups) + "]";
                        ComboGroups = "[" + String.Join(",", tmpComboGroups) + "]";
                    }
                }
            }

        }
    }
}
