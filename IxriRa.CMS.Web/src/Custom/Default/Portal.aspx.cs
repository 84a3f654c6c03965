/*
 * Adds one portal script to the page on its first load, chosen from the current session: the
 * SYSADM script wins over the admin one, and any other user gets the user script.
 */
using System;

namespace IxriRa.CMS.Web.Custom.Default
{
	public partial class Portal : IxriRa.CMS.Web.Common.Base.PageBase
	{
		public Portal()
		{
			this.UsingExtjs = true;
		}

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                if (Kernel.CurrentSession.IsSYSADM)
                    ClientScript.RegisterClientScriptInclude("JS", "JS/SysadmPortal.js");
                else if (Kernel.CurrentSession.IsAdmin)
                    ClientScript.RegisterClientScriptInclude ("JS", "JS/AdminPortal.js");
                else
                    ClientScript.RegisterClientScriptInclude("JS", "JS/UserPortal.js");
            }
        }
	}
}
