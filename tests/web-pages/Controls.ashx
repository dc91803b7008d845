<%@ WebHandler Language="C#" Class="Controls" %>
using System.Data;
using System.Web.UI.WebControls;
using VelveTia.FrameWork.Web;
public class Controls : System.Web.IHttpHandler
{
    public bool IsReusable { get { return false; } }
    public void ProcessRequest(System.Web.HttpContext context)
    {
        DataTable table = new DataTable();
        table.Columns.Add("Name");
        GridView empty = new GridView();
        ControlHelper.BindDataToGV(table, empty, false);
        table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("Text");
        table.Rows.Add("a", "long preview text");
        table.Rows.Add("b", "short");
        table.Rows.Add("a", "x");
        GridView grid = new GridView();
        ControlHelper.BindDataToGV(table, grid, false);
        GridView paged = new GridView { AllowPaging = true, PageSize = 2 };
        ControlHelper.BindDataToGV(table, paged, true);
        Label label = new Label();
        ControlHelper.SetLabel(label, "<b>&</b>");
        Button confirm = new Button(), info = new Button();
        ControlHelper.ShowConfirm(confirm, "Sure's?");
        ControlHelper.ShowInfo(info, "Done");
        ControlHelper.SetTextView(table, 0, "Text", 4, "...");
        ControlHelper.SetTextView(table, 1, "Text", 10, "...");
        context.Response.Write(string.Join("\n", empty.Rows.Count + ":" + empty.Rows[0].Cells.Count, string.Join(",", ControlHelper.GetGVPointText(grid, 0, null)),
            label.Text, confirm.Attributes["onclick"], info.Attributes["onclick"], table.Rows[0]["Text"], table.Rows[1]["Text"],
            paged.PageIndex + ":" + paged.Rows[0].Cells[1].Text));
    }
}
