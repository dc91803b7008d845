/*
 * Splits a layout string into literal runs and brace-delimited units using a Token cursor. Each
 * piece becomes a LayoutRenderer, with true passed for brace units and false for literal text.
 * MergeLayout then folds the whole list into its first renderer. The public CompileLayout
 * overloads return that renderer and its text.
 */
#region using

using System;
using System.Text;
using System.Collections;

#endregion

namespace VelveTia.Logging.Layout
{
    /// <summary>
    /// Xml配置布局解析类
    /// </summary>
    public static class LayoutParser
    {
        /// <summary>
        /// 解析XML配置文件的Layout属性（单个布局自定义参数命令）
        /// </summary>
        /// <param name="sr">Token</param>
        /// <returns>解析出的单个布局自定义参数</returns>
        private static string ParseLayoutUnit(Token sr)
        {
            int ch;
            //The StringBuilder class represents a mutable string of characters.
            StringBuilder lname = new StringBuilder();
            // Called with the cursor on the opening brace. It consumes characters up to, but not
            // including, the closing brace, which the caller's Read then consumes. Without a
            // closing brace it runs to the end of the input, so "{abc" yields "{abc".
            while ((ch = sr.Peek()) != -1)
            {
                if (ch == '{')
                {
                    lname.Append('{');
                    sr.Read();
                    continue;
                }
                // The closing brace is appended but not read, so the outer loop in CompileLayout
                // stays in step with the cursor.
                if (ch == '}')
                {
                    lname.Append('}');
                    break;
                }
                lname.Append((char)ch);
                sr.Read();
            }
            return lname.ToString();
        }
        /// <summary>
        /// 返回布局字符串（带自定义参数的格式化输出字符串）
        /// </summary>
        /// <param name="layout">布局字符串</param>
        /// <returns>布局字符串</returns>
        public static string CompileLayout(string layout)
        {
            string text;
            CompileLayout(layout, out text);
            return text;
        }
        /// <summary>
        /// 返回布局字符串（带自定义参数）
        /// </summary>
        /// <param name="layout">布局字符串</param>
        /// <param name="text">out Text字符串</param>
        /// <returns>布局字符串</returns>
        public static LayoutRenderer CompileLayout(string layout, out string text)
        {
            text = string.Empty;
            if (string.IsNullOrEmpty(layout))
                return null;
            ArrayList lines = new ArrayList();
            StringBuilder str = new StringBuilder();
            Token sr = new Token(layout);
            int ch;
            // Tracing "a{x}b" gives three renderers: "a" (false), "{x}" (true) and "b" (false).
            // Any pending literal text is flushed before a brace unit starts, so the pieces keep
            // their order.
            while ((ch = sr.Peek()) != -1)
            {
                if (ch == '{')
                {
                    if (str.Length > 0)
                    {
                        lines.Add(new LayoutRenderer(str.ToString(), false));
                        str.Length = 0;
                    }
                    lines.Add(new LayoutRenderer(ParseLayoutUnit(sr), true));
                }
                else
                {
                    str.Append((char)ch);
                }
                // This Read advances past the current character. After a brace unit it consumes
                // the closing brace that ParseLayoutUnit left in place.
                sr.Read();
            }
            if (str.Length > 0)
            {
                lines.Add(new LayoutRenderer(str.ToString(), false));
                str.Length = 0;
            }
            MergeLayout(lines);
            // Because every element is a LayoutRenderer, MergeLayout leaves exactly one for
            // non-empty input. For "a{x}b" its Text is "a{x}b", and it keeps the flag of the first
            // piece. Empty or null input returns earlier with null and text set to empty.
            LayoutRenderer layoutRenderer = lines.Count > 0 ? lines[0] as LayoutRenderer : null;
            text = layoutRenderer.Text;
            return layoutRenderer;
        }

        /// <summary>
        /// Each adjacent pair of non-null renderers is joined into the first, and the second is
        /// removed without advancing the index. The index moves on only past a null entry.
        /// </summary>
        public static void MergeLayout(ArrayList list)
        {
            int index = 0;
            while (index + 1 < list.Count)
            {
                LayoutRenderer current = list[index] as LayoutRenderer;
                LayoutRenderer next = list[index + 1] as LayoutRenderer;
                if (current != null && next != null)
                {
                    current.Text += next.Text;
                    list.RemoveAt(index + 1);
                }
                else
                {
                    index++;
                }
            }
        }
    }
}
