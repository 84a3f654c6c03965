namespace IxriRa.CMS.Web.Custom.Default
{
    public partial class Portal
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
