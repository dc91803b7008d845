/*
 * Provides a callback matching RemoteCertificateValidationCallback that accepts a server
 * certificate only when no SSL policy errors were reported.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace VelveTia.FrameWork.Web
{
    public static class WebServiceHelper
    {
        public static bool CheckValidationResult(object sender, X509Certificate certificate,X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
    }
}
