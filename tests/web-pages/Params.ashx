<%@ WebHandler Language="C#" Class="Params" %>
using VelveTia.FrameWork.Web;
public class Params : System.Web.IHttpHandler
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context)
    {
        context.Response.Write(string.Join("|", PageHelper.GetIntParam("i", 5), PageHelper.GetIntParam("bad", 5), PageHelper.GetIntParam("none", 5),
            PageHelper.GetStringParam("s"), PageHelper.GetStringParam("none"), PageHelper.GetBoolParam("b"), PageHelper.GetBoolParam("bad"), PageHelper.GetBoolParam("none")));
    }
}
