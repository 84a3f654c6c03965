namespace IxriRa.CMS.Web.Common.SystemAdmin.Setting
{
    public partial class Main
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
