using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace IxriRa.CMS.Web.Common.Base
{
    /// <summary>
    /// 所有頁面的基底類別：UsingExtjs 為 true 時，在頁首加入 Ext JS 與 ExtjsTheme 指定的佈景主題。
    /// The page's head must be runat="server". Ext JS comes from npm (extjs-gpl) under /lib.
    /// </summary>
    public class PageBase : Page
    {
        public enum ExtjsThemeEnum
        {
            Classic,
            Neptune
        }

        private const string ExtjsPath = "/lib/node_modules/extjs-gpl/build/";

        public bool UsingExtjs { get; set; }

        public ExtjsThemeEnum ExtjsTheme { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (!UsingExtjs || Header == null)
                return;

            string theme = "theme-" + ExtjsTheme.ToString().ToLower();
            Header.Controls.AddAt(0, new LiteralControl(
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + ExtjsPath + "classic/" + theme + "/resources/" + theme + "-all.css\" />" +
                "<script type=\"text/javascript\" src=\"" + ExtjsPath + "ext-all.js\"></script>" +
                "<script type=\"text/javascript\" src=\"" + ExtjsPath + "classic/" + theme + "/" + theme + ".js\"></script>"));
        }
    }
}
