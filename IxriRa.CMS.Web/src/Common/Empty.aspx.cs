/*
 * Answers each request with the server's local time as plain text, formatted year/month/day
 * hour:minute:second.
 */
using System;
using System.Web;
using System.Web.SessionState;

namespace IxriRa.CMS.Web.Common
{
    public class Empty : IHttpHandler, IRequiresSessionState, IReadOnlySessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            // Without NoCache, a browser or proxy could hand back an earlier time.
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            context.Response.Write(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
