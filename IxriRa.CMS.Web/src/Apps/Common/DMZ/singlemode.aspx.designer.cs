namespace IxriRa.CMS.Web.Apps.Common.DMZ
{
    public partial class singlemode
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.RadioButtonList IsAllow;

        protected global::System.Web.UI.WebControls.Button ButtonSave;
    }
}
