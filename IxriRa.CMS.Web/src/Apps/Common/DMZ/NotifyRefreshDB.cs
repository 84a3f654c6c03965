/*
 * Sends the refreshDB command to the background service through Tools.SendCommandToService. It
 * reports only whether the send itself threw.
 */
namespace IxriRa.CMS.Web.Apps.Common.DMZ
{
    using System;
    using System.Web;
    using IxriRa.CMS.Kernel.Common;

    public class NotifyRefreshDB : IHttpHandler
    {
        #region IHttpHandler Members
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            try
            {
                Tools.SendCommandToService("refreshDB", 0);
                // The reply is written only after SendCommandToService returns normally. It is
                // plain text with an unquoted key.
                context.Response.Write("{success:true}");

            }
            catch (Exception ex)
            {
                // Any exception from the send produces {success:false} and no other detail.
                context.Response.Write("{success:false}");
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
