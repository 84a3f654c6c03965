/*
 * Enables ExtJS for the log page and applies the Neptune theme, except for portlet requests.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Utility
{
    public partial class WinServiceLog : Common.Base.PageBase
    {
        protected string forPortlet = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            this.UsingExtjs = true;
            // Request[...] searches several request collections and gives null when the key is
            // absent. Only the exact string "Y" keeps the default theme.
            this.forPortlet = Request["forPortlet"];

            if ( forPortlet != "Y") this.ExtjsTheme = Base.PageBase.ExtjsThemeEnum.Neptune;

        }
    }
}
