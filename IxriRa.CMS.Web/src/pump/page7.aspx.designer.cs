namespace IxriRa.CMS.Web.pump
{
    public partial class page7
    {
        protected global::System.Web.UI.WebControls.Image pcst1;
        protected global::System.Web.UI.WebControls.Image pcst1s;
        protected global::System.Web.UI.WebControls.Image pcst2s;
        protected global::System.Web.UI.WebControls.Image pcst2;
        protected global::System.Web.UI.WebControls.Image alarm1;
        protected global::System.Web.UI.WebControls.Image alarm2;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.Timer Timer1;
        protected global::System.Web.UI.Timer Timer2;
        protected global::System.Web.UI.WebControls.Label Labelyyyy;
        protected global::System.Web.UI.WebControls.Label LabelHH;
        protected global::System.Web.UI.WebControls.Label Labelmm;
        protected global::System.Web.UI.WebControls.Label Labelss;
        protected global::System.Web.UI.WebControls.Label LabelMM2;
        protected global::System.Web.UI.WebControls.Label Labeldd;
        protected global::System.Web.UI.WebControls.Label Labelddd;
        protected global::System.Web.UI.WebControls.Label coptoday;
        protected global::System.Web.UI.WebControls.Label copysday;
        protected global::System.Web.UI.WebControls.Label copthism;
        protected global::System.Web.UI.WebControls.Label copbefm;
        protected global::System.Web.UI.WebControls.LinkButton lbexport;
        protected global::System.Web.UI.WebControls.ImageButton ss1;
        protected global::System.Web.UI.WebControls.ImageButton ss2;
        protected global::System.Web.UI.WebControls.LinkButton datestart;
        protected global::System.Web.UI.WebControls.LinkButton dateend;
        protected global::System.Web.UI.WebControls.Calendar Calendar1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList2;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList3;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList6;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList7;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList8;
    }
}
