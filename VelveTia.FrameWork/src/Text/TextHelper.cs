using System;

namespace VelveTia.FrameWork.Text
{
    /// <summary>
    /// 文本助手
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// 首页预览设置字符串
        /// </summary>
        /// <param name="text">原字符串</param>
        /// <param name="textNum">保留字数</param>
        /// <param name="endString">尾部替换字符串</param>
        /// <returns>保留前textNum个字符，超长时加上尾部字符串</returns>
        public static string SetTextView(string text, int textNum, string endString)
        {
            if (text.Length <= textNum)
            {
                return text;
            }
            return text.Substring(0, textNum) + endString;
        }
    }
}
