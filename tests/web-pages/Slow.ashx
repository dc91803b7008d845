<%@ WebHandler Language="C#" Class="Slow" %>
public class Slow : System.Web.IHttpHandler
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context)
    {
        System.Threading.Thread.Sleep(int.Parse(context.Request.QueryString["ms"] ?? "0"));
        context.Response.Write("done");
    }
}
