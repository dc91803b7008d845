/*
 * Helpers for ASP.NET Web Forms controls. They collect distinct cell texts from a GridView, bind a
 * DataTable so an empty table still renders one row, and HTML-encode label text. They also attach
 * confirm or alert scripts to a control's click and shorten a DataTable cell through
 * TextHelper.SetTextView. Each method works only on the objects passed in and keeps no state of
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using VelveTia.FrameWork.Text;

namespace VelveTia.FrameWork.Web
{
    /// <summary>
    /// Control控件助手
    /// </summary>
    public static class ControlHelper
    {
        #region GridView方法

        /// <summary>
        /// 获取指定GridView中指定列排除重复项后的值
        /// </summary>
        /// <param name="dg">GridView</param>
        /// <param name="ControlOrder">列索引</param>
        /// <param name="CheckBoxName">复选框ID，为空时处理所有行</param>
        /// <returns>指定列排除重复项后的值</returns>
        public static List<string> GetGVPointText(GridView dg, int ControlOrder,string CheckBoxName)
        {
            //初始化返回值
            List<string> Res = new List<string>();

            //处理所有行
            for (int i = 0; i < dg.Rows.Count; i++)
            {
                // With a checkbox name given, every row must contain a CheckBox with that ID
                // inside the same ControlOrder cell whose Text is collected. When paging is on,
                // dg.Rows holds only the current page.
                if (String.IsNullOrEmpty(CheckBoxName))
                {
                    //如果指定列的值在Res中不存在，则添加该值
                    if (!Res.Contains(dg.Rows[i].Cells[ControlOrder].Text))
                    {
                        // Contains keeps the first-seen order and drops exact repeats, so rows
                        // with texts A, B, A give [A, B].
                        Res.Add(dg.Rows[i].Cells[ControlOrder].Text);
                    }
                }
                else
                {
                    //选中
                    if (((CheckBox)dg.Rows[i].Cells[ControlOrder].FindControl(CheckBoxName)).Checked)
                    {
                        //如果指定列的值在Res中不存在，则添加该值
                        if (!Res.Contains(dg.Rows[i].Cells[ControlOrder].Text))
                        {
                            Res.Add(dg.Rows[i].Cells[ControlOrder].Text);
                        }
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// 绑定至GridView
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="gv"></param>
        public static void BindDataToGV(DataTable dt, GridView gv, bool UpdateFlag)
        {
            // An empty table gets one blank DataRow so the grid renders a row; that row's cells
            // are then replaced by a single empty cell. The blank row is added to the caller's
            // DataTable, which this call changes.
            if (dt.Rows.Count == 0)
            {
                //给DataTable新加一行
                dt.Rows.Add(dt.NewRow());
                gv.DataSource = dt;
                gv.DataBind();
                //清空所有列
                gv.Rows[0].Cells.Clear();
                //添加一个空的表格
                gv.Rows[0].Cells.Add(new TableCell());
            }
            else
            {
                gv.DataSource = dt;
                gv.DataBind();
            }
            // With UpdateFlag set and paging on, the grid moves to its last page and binds again.
            // For example, PageCount 4 and PageIndex 1 move to index 3, where rows appended at the
            // end of the table appear.
            if (gv.AllowPaging)
            {
                //翻到最后一页后重新绑定
                if (UpdateFlag && gv.PageIndex != gv.PageCount - 1) { gv.PageIndex = gv.PageCount - 1; gv.DataBind(); }
            }
        }

        #endregion
        #region Label方法

        /// <summary>
        /// Label.text   HTML编码显示
        /// </summary>
        /// <param name="lbl"></param>
        /// <param name="txtInput"></param>
        public static void SetLabel(Label lbl, string txtInput)
        {
            // Markup characters become entities, so "<b>" is shown literally instead of being
            // rendered.
            lbl.Text = HttpUtility.HtmlEncode(txtInput);
        }
        #endregion

        #region Button-确认消息 信息消息
        /// <summary>
        /// Button-确认消息
        /// </summary>
        /// <param name="Control">Button-ID</param>
        /// <param name="msg">信息内容</param>
        public static void ShowConfirm(WebControl Control, string msg)
        {
            // JavaScriptStringEncode escapes quotes, backslashes and line breaks so msg stays
            // inside the single-quoted literal. Returning the confirm result cancels the postback
            // when the user picks Cancel.
            Control.Attributes.Add("onclick", "return confirm('" + HttpUtility.JavaScriptStringEncode(msg) + "');");
        }
        
        /// <summary>
        /// Button-信息消息
        /// </summary>
        /// <param name="Control">Button-ID</param>
        /// <param name="msg">信息内容</param>
        public static void ShowInfo(WebControl Control, string msg)
        {
            // Returning false after the alert stops the control's default action, so the click
            // never posts back.
            Control.Attributes.Add("onclick", "alert('" + HttpUtility.JavaScriptStringEncode(msg) + "');return false;");
        }
        #endregion

        #region 首页预览设置字符串方法
        /// <summary>
        /// 首页预览设置字符串
        /// </summary>
        /// <param name="dt">表名</param>
        /// <param name="RowIndex">行编号</param>
        /// <param name="ColoumName">列名</param>
        /// <param name="TextNum">保留字数</param>
        /// <param name="EndString">尾部替换字符串</param>
        public static void SetTextView(DataTable dt, int RowIndex, string ColoumName, int TextNum, string EndString)
        {
            // Only a null or empty table is skipped; RowIndex must still be inside the table and
            // ColoumName must exist, or the indexers throw.
            if (dt != null && dt.Rows.Count > 0)
            {
                dt.Rows[RowIndex][ColoumName] = TextHelper.SetTextView(dt.Rows[RowIndex][ColoumName].ToString(), TextNum, EndString);
            }
        }
        #endregion

    }
}
