namespace IxriRa.CMS.Web.Sample.Tree
{
    public partial class Main
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
