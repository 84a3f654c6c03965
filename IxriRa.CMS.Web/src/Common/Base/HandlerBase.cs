/*
 * Base for the generic handlers: subclasses implement ProcessRequest, and the marker interface
 * gives them read-write session so CurrentSession works.
 */
using System.Web;
using System.Web.SessionState;

namespace IxriRa.CMS.Web.Common.Base
{
    /// <summary>
    /// 所有一般處理常式的基底類別，可讀寫 Session (CurrentSession)。
    /// </summary>
    public abstract class HandlerBase : IHttpHandler, IRequiresSessionState
    {
        public abstract void ProcessRequest(HttpContext context);

        public bool IsReusable
        {
            get
            {
                // False makes ASP.NET create a new instance for each request.
                return false;
            }
        }
    }
}
