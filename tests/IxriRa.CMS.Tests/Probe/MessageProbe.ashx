<%@ WebHandler Language="C#" Class="MessageProbe" %>
// Test probe: copied into the site by KernelSiteTests, so that Message runs as a caller in the site
// runs it (inside a request, signed in, with /Upload and CMSResource of the site).
using System.Web;
using IxriRa.CMS.Kernel.Common;

public class MessageProbe : IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public void ProcessRequest(HttpContext context)
    {
        HttpRequest r = context.Request;
        if (r["call"] == "send")
        {
            context.Response.Write(Message.SendLocalMessage(r["from"], r["to"], r["subject"], r["body"], 0, 0));
            return;
        }
        Message.MsgInfo info = new Message.MsgInfo();
        info.Receiver = r["to"];
        info.Subject = r["subject"];
        info.Content = r["body"];
        info.Attachs = r["attachs"] ?? "";
        info.AttachsCount = info.Attachs == "" ? 0 : info.Attachs.Split('|').Length;
        info.MsgBackup = 1;
        context.Response.Write(Message.ProcessLocalMessage(info, r["call"] == "save" ? Message.EnumMassageAction.Save : Message.EnumMassageAction.Send));
    }

    public bool IsReusable { get { return false; } }
}
