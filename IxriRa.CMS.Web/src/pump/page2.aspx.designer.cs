namespace IxriRa.CMS.Web.pump
{
    public partial class page2
    {
        protected global::System.Web.UI.WebControls.Image meter1;
        protected global::System.Web.UI.WebControls.Image meter2;
        protected global::System.Web.UI.WebControls.Image meter3;
        protected global::System.Web.UI.WebControls.Image meter4;
        protected global::System.Web.UI.WebControls.Image meter5;
        protected global::System.Web.UI.WebControls.Image meter6;
        protected global::System.Web.UI.WebControls.Image meter7;
        protected global::System.Web.UI.WebControls.Image meter8;
        protected global::System.Web.UI.WebControls.Image meter9;
        protected global::System.Web.UI.WebControls.Image meter11;
        protected global::System.Web.UI.WebControls.Image meter12;
        protected global::System.Web.UI.WebControls.Image meter13;
        protected global::System.Web.UI.WebControls.Image meter14;
        protected global::System.Web.UI.WebControls.Image meter15;
        protected global::System.Web.UI.WebControls.Image meter16;
        protected global::System.Web.UI.WebControls.Image meter17;
        protected global::System.Web.UI.WebControls.Image todaypsnbar;
        protected global::System.Web.UI.WebControls.Image yesdpsnbar;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.Timer Timer1;
        protected global::System.Web.UI.Timer Timer2;
        protected global::System.Web.UI.WebControls.Label Labelupdt;
        protected global::System.Web.UI.WebControls.Label tkwh1;
        protected global::System.Web.UI.WebControls.Label tkwh2;
        protected global::System.Web.UI.WebControls.Label tkwh3;
        protected global::System.Web.UI.WebControls.Label tkwh4;
        protected global::System.Web.UI.WebControls.Label tkwh5;
        protected global::System.Web.UI.WebControls.Label tkwh6;
        protected global::System.Web.UI.WebControls.Label tkwh7;
        protected global::System.Web.UI.WebControls.Label tkwh8;
        protected global::System.Web.UI.WebControls.Label tkwh9;
        protected global::System.Web.UI.WebControls.Label tkwh10;
        protected global::System.Web.UI.WebControls.Label tkwh11;
        protected global::System.Web.UI.WebControls.Label tkwh12;
        protected global::System.Web.UI.WebControls.Label tkwh13;
        protected global::System.Web.UI.WebControls.Label tkwh14;
        protected global::System.Web.UI.WebControls.Label tkwh15;
        protected global::System.Web.UI.WebControls.Label tkwh16;
        protected global::System.Web.UI.WebControls.Label nt1;
        protected global::System.Web.UI.WebControls.Label nt2;
        protected global::System.Web.UI.WebControls.Label nt3;
        protected global::System.Web.UI.WebControls.Label nt4;
        protected global::System.Web.UI.WebControls.Label nt5;
        protected global::System.Web.UI.WebControls.Label nt6;
        protected global::System.Web.UI.WebControls.Label nt7;
        protected global::System.Web.UI.WebControls.Label nt8;
        protected global::System.Web.UI.WebControls.Label nt9;
        protected global::System.Web.UI.WebControls.Label nt10;
        protected global::System.Web.UI.WebControls.Label nt11;
        protected global::System.Web.UI.WebControls.Label nt12;
        protected global::System.Web.UI.WebControls.Label nt13;
        protected global::System.Web.UI.WebControls.Label nt14;
        protected global::System.Web.UI.WebControls.Label nt15;
        protected global::System.Web.UI.WebControls.Label nt16;
        protected global::System.Web.UI.WebControls.Label psn1;
        protected global::System.Web.UI.WebControls.Label psn2;
        protected global::System.Web.UI.WebControls.Label psn3;
        protected global::System.Web.UI.WebControls.LinkButton lbup;
    }
}
