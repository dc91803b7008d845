<%@ WebHandler Language="C#" Class="SessionCode" %>
public class SessionCode : System.Web.IHttpHandler, System.Web.SessionState.IRequiresSessionState
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context)
    {
        context.Response.Write(context.Session[VelveTia.FrameWork.Web.HttpHandler.ValidCodeHandler.CodeSessionName]);
    }
}
