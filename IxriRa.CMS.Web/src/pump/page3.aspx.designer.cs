namespace IxriRa.CMS.Web.pump
{
    public partial class page3
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.Timer Timer1;

        protected global::System.Web.UI.WebControls.Label Labelupdt;

        protected global::System.Web.UI.WebControls.Label Labeldate;

        protected global::System.Web.UI.WebControls.Calendar Calendar1;

        protected global::System.Web.UI.WebControls.CheckBox CheckBox1;

        protected global::System.Web.UI.WebControls.CheckBox CheckBox2;

        protected global::System.Web.UI.WebControls.CheckBox CheckBox3;

        protected global::System.Web.UI.WebControls.CheckBox CheckBox4;

        protected global::System.Web.UI.WebControls.RadioButton optday;

        protected global::System.Web.UI.WebControls.LinkButton lbup;

        protected global::System.Web.UI.WebControls.LinkButton lbc;

        protected global::System.Web.UI.WebControls.LinkButton lbexport;
    }
}
