namespace IxriRa.CMS.Web.Common.SystemAdmin.Utility
{
    public partial class WinServiceLog
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
