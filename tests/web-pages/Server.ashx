<%@ WebHandler Language="C#" Class="Server" %>
using VelveTia.FrameWork.Web;
public class Server : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context)
    {
        context.Session["touch"] = 1;
        context.Response.Write(string.Join("\n", ServerHelper.GetClientIP(), ServerHelper.GetUrl(), ServerHelper.GetRawUrl(), ServerHelper.GetUrlReferrer(),
            ServerHelper.GetRemoteAddr(), ServerHelper.GetRealRemoteAddr(), ServerHelper.GetVIAIP(), ServerHelper.GetVIPIPs(), ServerHelper.GetScriptName(),
            ServerHelper.GetServerName(), ServerHelper.GetServerPort(), ServerHelper.GetRequestMethod(), ServerHelper.GetServerProtocol(),
            ServerHelper.GetHttpReferer(), ServerHelper.GetQueryString(), ServerHelper.GetSessionID() == context.Session.SessionID));
    }
}
