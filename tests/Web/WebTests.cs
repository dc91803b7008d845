/*
 * Calls a running web site over HTTP and checks the status codes, the response bodies and the
 * lines the site's modules write to its log. Get sends each request with the instance's cookie
 * container and a fixed user agent, and can add proxy headers. It also hands back the response of
 * a failed status instead of throwing. Text reads a body as a string, and WebLog reads
 * logs/web.log under the folder named by VELVETIA_SITE. Keeping the cookies lets the valid-code
 * test read back the code from the same session that drew the image.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using VelveTia.FrameWork.Web;
using Xunit;

namespace VelveTia.Tests.Web
{
    /// <summary>
    /// The web parts inside ASP.NET: examples/web with the pages of tests/web-pages, served by test.sh
    /// (examples/web/run.sh) through fastcgi-mono-server4 behind nginx on 127.0.0.1:8080; the
    /// site's folder is VELVETIA_SITE.
    /// </summary>
    public class WebTests
    {
        private const string Site = "http://127.0.0.1:8080/";
        /// <summary>
        /// xUnit makes a new instance for each test, so a session lasts only within one test.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();

        private HttpWebResponse Get(string path, string referer = null, string forwardedFor = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Site + path);
            request.CookieContainer = cookies;
            request.UserAgent = "velvetia-test";
            request.Referer = referer;
            // Via and X-Forwarded-For make the request look as if it passed through a proxy on
            // this machine.
            if (forwardedFor != null)
            {
                request.Headers.Add("Via", "1.1 velvetia-proxy");
                request.Headers.Add("X-Forwarded-For", forwardedFor);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // GetResponse throws WebException for error statuses; the response inside it lets
                // tests assert on a 500.
                return (HttpWebResponse)ex.Response;
            }
        }

        private string Text(string path, string referer = null, string forwardedFor = null)
        {
            using (HttpWebResponse response = Get(path, referer, forwardedFor))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private static string WebLog()
        {
            return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("VELVETIA_SITE"), "logs", "web.log"));
        }

        [Fact]
        public void CatchErrorModuleLogsAFailedRequestWithItsFacts()
        {
            // The fresh id makes the logged URL unique, so the later check on ResponseUri matches
            // this request's entry only.
            using (HttpWebResponse response = Get("Fail.ashx?id=" + Guid.NewGuid().ToString("N")))
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                string log = WebLog();
                Assert.Contains("VelveTia.Logging.CatchErrorHttpModule 捕获异常", log);
                Assert.Contains("ExceptionMessage:[web boom]", log);
                Assert.Contains("WebRequestUrl:[#RequestUrl:" + response.ResponseUri + "]", log);
                Assert.Contains("WebUserHostAddress:[#UserHostAddress:127.0.0.1]", log);
                Assert.Contains("WebUserAgent:[#UserAgent:velvetia-test]", log);
            }
        }

        [Fact]
        public void PageTimeModuleLogsOnlySlowRequests()
        {
            string id = Guid.NewGuid().ToString("N");
            // A request without the id, so however long it takes, it cannot match the id-based
            // checks below.
            Text("Slow.ashx?ms=0");

            Text("Slow.ashx?ms=0&id=" + id);
            Text("Slow.ashx?ms=600&id=" + id);

            string log = WebLog();
            // Only the 600 ms request should appear with its URL and ExcuteTime; the 0 ms request
            // with the same id must not be logged.
            Assert.Contains("[Url=" + Site + "Slow.ashx?ms=600&id=" + id + "] [ExcuteTime=", log);
            Assert.DoesNotContain("Slow.ashx?ms=0&id=" + id, log);
        }

        [Fact]
        public void ValidCodeHandlerDrawsTheCodeKeptInTheSession()
        {
            using (HttpWebResponse response = Get("ValidCode.axd"))
            using (Bitmap image = new Bitmap(response.GetResponseStream()))
            {
                Assert.Equal("image/Gif", response.ContentType);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif, image.RawFormat);
                // The code image is a 50 by 22 GIF.
                Assert.Equal(new Size(50, 22), image.Size);
            }

            // Sent with the same cookies, so the four-digit code comes from the session that
            // ValidCode.axd just filled.
            Assert.Matches("^[0-9]{4}$", Text("SessionCode.ashx"));
        }

        [Fact]
        public void PageHelperReadsParamsAndPages()
        {
            Assert.Equal("12|5|5|abc||True|False|False", Text("Params.ashx?i=12&bad=12a&s=abc&b=True"));

            string html = "<html><head><title>VelveTia 标题</title></head><body>page</body></html>\n";
            Assert.Equal(html, PageHelper.GetPageHtml(Site + "Title.html"));
            Assert.Equal(html, PageHelper.GetPageHtml(Site + "Title.html", "utf-8"));
            // four in a row: each call gives its connection back
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(html, PageHelper.GetPageHtml(Site + "Title.html", "utf-8", true));
            }
            byte[] file;
            Assert.True(PageHelper.GetNetFile(Site + "Title.html", out file));
            Assert.Equal(Encoding.UTF8.GetBytes(html), file);
            Assert.Equal(Encoding.UTF8.GetBytes(html), PageHelper.GetNetFile(Site + "Title.html"));
            Assert.Equal("VelveTia 标题", PageHelper.GetPageTitle(Site + "Title.html"));

            // Port 1 refuses the connection. GetPageHtml throws there, while GetNetFile and
            // GetPageTitle report the failure as false or null and "" instead.
            Assert.Throws<WebException>(() => PageHelper.GetPageHtml("http://127.0.0.1:1/"));
            Assert.Throws<ApplicationException>(() => PageHelper.GetPageHtml(""));
            Assert.False(PageHelper.GetNetFile("http://127.0.0.1:1/", out file));
            Assert.Null(file);
            Assert.Null(PageHelper.GetNetFile("http://127.0.0.1:1/"));
            Assert.Equal("", PageHelper.GetPageTitle("http://127.0.0.1:1/"));
        }

        [Fact]
        public void ServerHelperGivesTheCurrentRequestsValues()
        {
            // The second argument becomes the Referer, which comes back twice in the
            // newline-separated values.
            string[] values = Text("Server.ashx?q=1", Site + "from").Split('\n');

            Assert.Equal(new[] { "127.0.0.1", Site + "Server.ashx?q=1", "/Server.ashx?q=1", Site + "from", "127.0.0.1", "127.0.0.1", "127.0.0.1", "127.0.0.1",
                "/Server.ashx", "127.0.0.1", "8080", "GET", "HTTP/1.1", Site + "from", "q=1", "True" }, values);
            // through a proxy on this machine: the entry that proxy added, not what the client sent
            values = Text("Server.ashx", null, "198.51.100.7, 203.0.113.9").Split('\n');
            // Values 5 and 6 are the last X-Forwarded-For entry, and value 7 is the whole header.
            Assert.Equal(new[] { "203.0.113.9", "203.0.113.9", "198.51.100.7, 203.0.113.9" }, new[] { values[5], values[6], values[7] });
        }

        [Fact]
        public void ControlHelperFillsGridsLabelsButtonsAndPreviews()
        {
            string[] values = Text("Controls.ashx").Split('\n');

            Assert.Equal(new[] { "1:1", "a,b", "&lt;b&gt;&amp;&lt;/b&gt;", "return confirm('Sure\\u0027s?');", "alert('Done');return false;", "long...", "short", "1:x" }, values);
        }
    }
}
