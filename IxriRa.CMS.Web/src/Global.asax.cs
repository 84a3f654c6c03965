/*
 * Reads the default language from web configuration at startup and stores it application-wide,
 * falling back to zh_TW when the setting is blank. It then checks the connection string and runs
 * the kernel's system initialisation. Before each page or handler that has session state, it sets
 * the thread culture from the session's language. At shutdown it aborts every thread in Threads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using IxriRa.CMS.Kernel;
using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Kernel.DataAccess;

namespace IxriRa.CMS.Web
{
    public class Global : HttpApplication
    {
        private readonly List<System.Threading.Thread> Threads = new List<System.Threading.Thread>();

        private string aaa = "";
        private bool islinux = true;

        protected void Application_Start(object sender, EventArgs e)
        {
            var configuration = WebConfigurationManager.OpenWebConfiguration("~/");
            var systemLanguage = configuration.AppSettings.Settings["SystemLanguage"].Value.ToString();
            // A blank setting means zh_TW; any other value must be the integer value of a
            // LanguageEnum member, because int.Parse throws otherwise.
            if (systemLanguage == "")
                HttpContext.Current.Application["UserLanguage"] = (int)LanguageEnum.zh_TW;
            else
                HttpContext.Current.Application["UserLanguage"] = int.Parse(systemLanguage);

            //檢查連線字串是否有設定
            new Utility().GetConnection(true);

            // Runs only after the connection check above.
            Tools.SystemInit();
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {
        }

        protected void Session_End(object sender, EventArgs e)
        {
        }

        protected void Application_End(object sender, EventArgs e)
        {
            // Each abort has its own try block, so one thread failing to abort does not stop the
            // rest from being aborted.
            foreach (var t in Threads)
                try
                {
                    t.Abort();
                }
                catch (Exception)
                {
                }
        }

        protected void Application_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            // Session is null for requests whose handler does not use session state, and those
            // keep the default culture.
            if (HttpContext.Current.Session != null)
            {
                var lang = string.Empty;

                //直接DLL中設定語系
                switch (CurrentSession.GetLanguage())
                {
                    case LanguageEnum.zh_CN:
                        lang = "zh-cn";
                        break;
                    case LanguageEnum.zh_TW:
                        lang = "zh-tw";
                        break;
                    case LanguageEnum.en:
                        lang = "en";
                        break;
                }

                // A language outside the three cases leaves lang empty, and both calls then
                // produce the invariant culture. For "en", CreateSpecificCulture gives en-US for
                // formatting, while the UI culture stays neutral for resource lookup.
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(lang);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            }
        }
    }
}
