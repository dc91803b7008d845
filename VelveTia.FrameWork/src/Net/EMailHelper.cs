/*
 * Sends one HTML e-mail through an SMTP server that needs a login and an SSL/TLS connection. The
 * message and the client are built for each call and disposed of afterwards.
 */
using System.Text;
using System.Net.Mail;
using System.Net;


namespace VelveTia.FrameWork.Net
{
    /// <summary>
    /// 基于网络封装的部分功能
    /// </summary>
    public class EMailHelper
    {
        /// <summary>
        /// SMTP发邮件 基于信任状实现 SSL TSL安全模式
        /// </summary>
        /// <param name="SendFrom">邮件来自地址</param>
        /// <param name="SendTo">收件邮箱地址</param>
        /// <param name="strTitle">标题</param>
        /// <param name="strBody">邮件内容</param>
        /// <param name="SmtpServer">SMTP服务器地址</param>
        /// <param name="SmtpID">SMTP服务器账号</param>
        /// <param name="SmtpPassWord">SMTP服务器密码</param>
        public static void SendMail(string SendFrom, string SendTo, string strTitle, string strBody,string SmtpServer,string SmtpID,string SmtpPassWord)
        {
            // The MailMessage constructor parses SendFrom and SendTo as addresses, so a malformed
            // address throws here before any connection is made.
            MailMessage msg = new MailMessage(SendFrom, SendTo, strTitle, strBody);
            SmtpClient client = new SmtpClient(SmtpServer);
            client.EnableSsl = true;
            client.UseDefaultCredentials = false;
            client.Credentials = new NetworkCredential(SmtpID, SmtpPassWord);
            client.DeliveryMethod = SmtpDeliveryMethod.Network;
            // On .NET Framework, Encoding.Default is the machine's ANSI code page, so the body
            // bytes depend on the host's regional settings.
            msg.BodyEncoding = Encoding.Default;
            msg.IsBodyHtml = true;

            try
            {
                // Send errors reach the caller unchanged; the finally block still releases the
                // message and the client.
                client.Send(msg);
            }
            finally
            {
                msg.Dispose();
                client.Dispose();
            }
        }
    }
}
