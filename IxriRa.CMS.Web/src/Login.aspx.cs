/*
 * Code-behind for the login form: only a POST attempts sign-in, and Message stays empty unless
 * that attempt fails.
 */
using System;
using IxriRa.CMS.Kernel;

namespace IxriRa.CMS.Web
{
    /// <summary>
    /// 登入頁：帳號密碼正確時進入 Portal，否則留在本頁並顯示訊息。
    /// </summary>
    public partial class Login : System.Web.UI.Page
    {
        protected string Message = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.HttpMethod != "POST")
                return;

            // Response.Redirect with one argument ends the response here, and the relative path
            // resolves against the login page's folder.
            if (CurrentSession.SignIn(Request.Form["Id"], Request.Form["Password"]))
                Response.Redirect("Custom/Default/Portal.aspx");
            else
                Message = "帳號或密碼錯誤";
        }
    }
}
