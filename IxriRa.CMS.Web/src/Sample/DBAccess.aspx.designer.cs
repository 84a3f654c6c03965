namespace IxriRa.CMS.Web.Sample
{
    public partial class DBAccess
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
