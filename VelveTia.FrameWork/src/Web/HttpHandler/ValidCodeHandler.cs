/*
 * Serves a small GIF captcha of random digits and stores the same code in session state, so a
 * later request can compare the user's input with it. ProcessRequest hands the context to
 * CreateCheckCodeImage. That method calls GenerateCheckCode, saves the result under
 * CodeSessionName, draws it and writes the image bytes. The public static fields act as
 * process-wide settings read on every request, so changing one affects all later images.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace VelveTia.FrameWork.Web.HttpHandler
{
    /// <summary>
    /// ValidCodeHandler 的摘要说明
    /// </summary>
    public class ValidCodeHandler : IHttpHandler,IRequiresSessionState
    {
        /// <summary>
        /// 是否启用后台干扰码
        /// </summary>
        public static bool IsUseBGDraw = false;
        /// <summary>
        /// 是否启用前台干扰码
        /// </summary>
        public static bool IsUseFrontDraw = false;
        /// <summary>
        /// Session中存储验证码的名字
        /// </summary>
        public static string CodeSessionName = "VelveTia.FrameWork.ValidCode";
        /// <summary>
        /// 字体
        /// </summary>
        public static string FontName = "Arial";
        /// <summary>
        /// 字体大小
        /// </summary>
        public static int FontSize = 12;
        /// <summary>
        /// 获取验证码字符串
        /// </summary>
        public static string CodeChar = "0123456789";
        /// <summary>
        /// 验证码个数
        /// </summary>
        public static int CodeNum = 4;

        /// <summary>
        /// 获取验证字符串
        /// </summary>
        /// <param name="codeChar"></param>
        /// <param name="codeNum"></param>
        /// <returns></returns>
        private string GenerateCheckCode(string codeChar, int codeNum)
        {
            // Each of the codeNum positions draws four bytes from the cryptographic generator,
            // reads them as an unsigned integer and takes it modulo the alphabet length. For
            // example, a value of 1234567 with the ten digits gives index 7, the character '7'. An
            // empty alphabet makes the modulo throw, and a codeNum of zero yields an empty code.
            char[] allcharArray = codeChar.ToCharArray();
            string RandomCode = "";
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for (int i = 0; i < codeNum; i++)
                {
                    random.GetBytes(buffer);
                    int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)allcharArray.Length);
                    RandomCode += allcharArray[index].ToString();
                }
            }
            return RandomCode;
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="context"></param>
        private void CreateCheckCodeImage(HttpContext context)
        {
            //获取验证码字符串
            string checkCode = GenerateCheckCode(CodeChar, CodeNum);
            // An empty code ends the request before the session is touched, so the response
            // carries no image.
            if (checkCode == null || checkCode.Trim() == String.Empty) return;

            //不缓存
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
            //保存验证码到Session
            context.Session[CodeSessionName] = checkCode;

            //生产图片对象
            Bitmap image = new Bitmap((int)Math.Ceiling((checkCode.Length * 12.5)), 22);
            //画图对象
            Graphics g = Graphics.FromImage(image);

            // The bitmap is 12.5 pixels wide per character, rounded up, and 22 pixels high, so the
            // default four digits give a 50 by 22 image. g and image are released in the finally
            // block whatever happens while drawing.
            try
            {
                //生产随机生码
                Random random = new Random();
                //背景颜色
                g.Clear(Color.White);
                //画干扰线
                if (IsUseBGDraw == true)
                {
                    // Five silver lines between random points sit behind the text because they are
                    // drawn before DrawString.
                    for (int i = 0; i < 5; i++)
                    {
                        int x1 = random.Next(image.Width);
                        int x2 = random.Next(image.Width);
                        int y1 = random.Next(image.Height);
                        int y2 = random.Next(image.Height);
                        g.DrawLine(Pens.Silver, x1, y1, x2, y2);
                    }
                }
                //字体设置
                Font font = new Font(FontName, FontSize, (FontStyle.Bold | FontStyle.Italic));
                //笔刷
                LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height),
                 Color.Blue, Color.DarkRed, 1.2f, true);
                //画图片的字符串
                g.DrawString(checkCode, font, brush, 2, 2);
                font.Dispose();
                brush.Dispose();
                //画图片的干扰码，交错显示
                if (IsUseFrontDraw == true)
                {
                    // Random.Next() is never negative, so the alpha byte of each noise colour
                    // falls between 0 and 127 and the 100 dots are partly transparent.
                    for (int i = 0; i < 100; i++)
                    {
                        int x = random.Next(image.Width);
                        int y = random.Next(image.Height);
                        image.SetPixel(x, y, Color.FromArgb(random.Next()));
                    }
                }
                //画图片的边框线
                g.DrawRectangle(Pens.Silver, 0, 0, image.Width - 1, image.Height - 1);
                //保存图片数据
                MemoryStream stream = new MemoryStream();
                image.Save(stream, ImageFormat.Gif);
                //输出图片流
                context.Response.ClearContent();
                // ClearContent drops anything already buffered, so only the GIF bytes reach the
                // client. The no-cache setting made earlier keeps browsers from reusing an older
                // captcha.
                context.Response.ContentType = "image/Gif";
                context.Response.BinaryWrite(stream.ToArray());
            }
            finally
            {
                g.Dispose();
                image.Dispose();
            }
        }

        /// <summary>
        /// 处理具体响应
        /// </summary>
        /// <param name="context">http上下文</param>
        public void ProcessRequest(HttpContext context)
        {
            CreateCheckCodeImage(context);
        }

        /// <summary>
        /// 判断是否能被再次使用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // ASP.NET may reuse one instance for many requests; the handler keeps no instance
                // fields and reads only static settings and per-call locals.
                return true;
            }
        }
    }
}
