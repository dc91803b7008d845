<%@ WebHandler Language="C#" Class="Fail" %>
public class Fail : System.Web.IHttpHandler
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context) { throw new System.InvalidOperationException("web boom"); }
}
