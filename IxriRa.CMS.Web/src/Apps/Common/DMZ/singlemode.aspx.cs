/*
 * A settings page that shows and toggles the SingleMode entry in the appSettings of the site's
 * root web.config. On the first load it prints the current value and selects the matching radio
 * button. On save it rewrites the entry as Y or N, waits five seconds, asks the service to stop
 * itself and makes the browser reload the page.
 */
namespace IxriRa.CMS.Web.Apps.Common.DMZ
{
    using System;
    using System.Configuration;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Xml.Linq;
    using IxriRa.CMS.Kernel.Common;
    using System.Threading;
    using IxriRa.CMS.Kernel.DataAccess;
    using MySql.Data.MySqlClient;
    using IxriRa.CMS.Web.Common.Base;
    using System.Web.Configuration;

    /// <summary>
    ///This class is a singlemode-params setting page.  Administrator can set the params.
    /// </summary>
    public partial class singlemode : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // The configuration is opened on every request, including postbacks. A failure while
            // printing the value is caught, so the page still renders.
            System.Configuration.Configuration configuration = WebConfigurationManager.OpenWebConfiguration("~/");
            try
            {
                Response.Write("單機系統模式 = " + configuration.AppSettings.Settings["SingleMode"].Value.ToString() + "</br>");
                
            }
            catch
            { }
            

            // The labels are set again on every request. Item 0 always means Y and item 1 always
            // means N.
            IsAllow.Items[0].Text = "開啟單機系統功能";
            IsAllow.Items[1].Text = "關閉單機系統功能";

            if (!this.IsPostBack)
            {

                // Any value other than Y or N leaves the selection as the markup defines it.
                if (configuration.AppSettings.Settings["SingleMode"].Value.ToString() == "Y")
                {
                    IsAllow.Items[0].Selected = true;
                    IsAllow.Items[1].Selected = false;
                }
                else if (configuration.AppSettings.Settings["SingleMode"].Value.ToString() == "N")
                {
                    IsAllow.Items[1].Selected = true;
                    IsAllow.Items[0].Selected = false;
                }


            }
        }

        protected void ButtonSave_click(object sender, EventArgs e)
        {
            // N is checked first. If neither item is selected, nothing is written, but the wait,
            // the stop command and the reload still happen.
            if (IsAllow.Items[1].Selected)
            {
                Configuration cfg = WebConfigurationManager.OpenWebConfiguration("~/");
                // Removing and then adding the key replaces the value whether or not it already
                // existed. Saving with Full writes the whole configuration back to web.config,
                // which also makes ASP.NET restart the application.
                cfg.AppSettings.Settings.Remove("SingleMode");
                cfg.AppSettings.Settings.Add("SingleMode", "N");
                cfg.Save(ConfigurationSaveMode.Full);

             


            }
            else if (IsAllow.Items[0].Selected)
            {
                Configuration cfg = WebConfigurationManager.OpenWebConfiguration("~/");
                cfg.AppSettings.Settings.Remove("SingleMode");
                cfg.AppSettings.Settings.Add("SingleMode", "Y");
                cfg.Save(ConfigurationSaveMode.Full);
            }

            // The pause blocks this request for the full 5000 ms before StopSelf is sent.
            System.Threading.Thread.Sleep(5000);//暫停五秒鐘讓資料都先存起來
            //關閉服務讓服務重啟後連線

            try
            {
                // The returned result is never read. Any exception is ignored, so the page still
                // reloads.
                string result = Tools.SendCommandToServiceGetResult("StopSelf", 0);
            }
            catch (Exception ex)
            {
            }

           
            // A Refresh of 0 reloads the page immediately, and the reload reads the saved value
            // back. The alert script is sent in this same response.
            Response.AddHeader("Refresh", "0");
            Response.Write("<script>alert('OK')</script>");
        }
    }
}
