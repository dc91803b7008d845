using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using VelveTia.FrameWork.Config;
using VelveTia.FrameWork.Drawing;
using VelveTia.FrameWork.IO;
using VelveTia.FrameWork.Net;
using VelveTia.FrameWork.Security;
using VelveTia.FrameWork.Serialization;
using VelveTia.FrameWork.Sys;
using VelveTia.FrameWork.Web;
using VelveTia.Tests.Logging;
using Xunit;

namespace VelveTia.Tests.FrameWork
{
    public class FrameWorkTests
    {
        /// <summary>
        /// Gives each call its own temp folder named with a new GUID, so tests and theory cases
        /// never share files. The folders are not removed.
        /// </summary>
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "velvetia-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Lowercase two-digit hex per byte, the form the expected digests below are written in.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        [Fact]
        public void DotNetConfigReadsANameValueSectionOfTheAppConfig()
        {
            // Writes program.exe.config declaring a "site" section read by NameValueSectionHandler
            // with one key, Title. Isolated.Run makes this file the new domain's app.config.
            string dir = Isolated.NewProgram("program.exe.config",
                "<configuration><configSections><section name=\"site\" type=\"System.Configuration.NameValueSectionHandler, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" /></configSections>"
                + "<site><add key=\"Title\" value=\"Back end\" /></site></configuration>");

            // Three reads joined by "|": a present key gives "Back end", a missing key in a loaded
            // section gives "", and an undeclared section gives "". The string reaches this domain
            // through Isolated.Result.
            object seen = Isolated.Run(dir, () => Isolated.Result(DotNetConfig.GetValueFromSection("site", "Title") + "|"
                + DotNetConfig.GetValue(DotNetConfig.LoadUserConfigSection("site"), "Missing") + "|" + DotNetConfig.GetValueFromSection("nosection", "Title")));

            Assert.Equal("Back end||", seen);
        }

        [Fact]
        public void MakeThumbnailGivesEachOptionsSizeAndCropInTheAskedFormat()
        {
            string dir = NewDir();
            string source = Path.Combine(dir, "source.png");
            // The 800x600 source is blue with 100-pixel red stripes down both sides, so the crop
            // and stretch results can be told apart by pixel colour.
            using (Bitmap bitmap = new Bitmap(800, 600))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Blue);
                graphics.FillRectangle(Brushes.Red, 0, 0, 100, 600);
                graphics.FillRectangle(Brushes.Red, 700, 0, 100, 600);
                bitmap.Save(source, ImageFormat.Png);
            }
            // Writes each thumbnail to disk and loads it back, so the saved format and size are
            // what get checked.
            Func<string, ImageFormat, int, int, ThumbnailOption, Bitmap> make = (name, format, width, height, option) =>
            {
                string path = Path.Combine(dir, name);
                ImageHelper.MakeThumbnail(source, path, format, width, height, option);
                return new Bitmap(path);
            };

            // SetWeight keeps width 200 and derives height 600 * 200 / 800 = 150, ignoring the 999
            // given. SetHeight keeps height 150 and derives width 200.
            using (Bitmap weight = make("w.jpg", ImageFormat.Jpeg, 200, 999, ThumbnailOption.SetWeight))
            using (Bitmap height = make("h.png", ImageFormat.Png, 999, 150, ThumbnailOption.SetHeight))
            using (Bitmap both = make("b.gif", ImageFormat.Gif, 100, 100, ThumbnailOption.SetHeightAndWeight))
            using (Bitmap cut = make("c.png", ImageFormat.Png, 200, 200, ThumbnailOption.CutHeightAndWeight))
            {
                Assert.Equal(new Size(200, 150), weight.Size);
                Assert.Equal(ImageFormat.Jpeg, weight.RawFormat);
                Assert.Equal(new Size(200, 150), height.Size);
                Assert.Equal(new Size(100, 100), both.Size);
                Assert.Equal(ImageFormat.Gif, both.RawFormat);
                // SetHeightAndWeight stretches the whole image to 100x100, so the red stripe is
                // still at the left edge.
                Assert.True(both.GetPixel(2, 50).R > 200);
                Assert.Equal(new Size(200, 200), cut.Size);
                // CutHeightAndWeight crops the centre: the 600x600 square at x 100 to 700 misses
                // both red stripes, so both edges are blue after scaling to 200x200.
                Assert.True(cut.GetPixel(2, 100).B > 200 && cut.GetPixel(197, 100).B > 200);
            }
        }

        [Theory]
        [InlineData("GB2312")]
        [InlineData("utf-8")]
        public void FileHelperWritesReadsCopiesDeletesAndRenames(string encode)
        {
            string dir = NewDir();
            // Neither "sub" here nor "copies" and "moved" below exist beforehand. The helpers
            // create the folders they write into.
            string file = Path.Combine(dir, "sub", "a.txt");

            FileHelper.WriteToFile(file, "第一行", false, encode);
            // The true argument appends, so the first line survives, and the read-back is both
            // texts split by one newline.
            FileHelper.WriteLineToFile(file, "第二行", true, encode);
            Assert.Equal("第一行" + Environment.NewLine + "第二行", FileHelper.ReadFile(file, encode));
            Encoding encoding = Encoding.GetEncoding(encode);
            // After any preamble (a BOM for utf-8, none for GB2312), the file's bytes are the
            // first line in the asked encoding.
            Assert.Equal(encoding.GetBytes("第一行"), File.ReadAllBytes(file).Skip(encoding.GetPreamble().Length).Take(encoding.GetByteCount("第一行")));
            Assert.Equal("第二行", FileHelper.ReadFileWithLine(file, 2, encode));

            string copy = Path.Combine(dir, "copies", "b.txt");
            FileHelper.CopyFile(file, copy);
            FileHelper.DeleteFile(file);
            Assert.False(File.Exists(file));
            string moved = Path.Combine(dir, "moved", "c.txt");
            FileHelper.RenameFile(copy, moved);
            // A full target path moves the file into another folder, while a bare name renames it
            // in place, giving moved/d.txt.
            FileHelper.RenameFile(moved, "d.txt");
            Assert.False(File.Exists(copy));
            Assert.Equal("第一行" + Environment.NewLine + "第二行", FileHelper.ReadFile(Path.Combine(dir, "moved", "d.txt"), encode));
            // A relative source path throws ApplicationException.
            Assert.Throws<ApplicationException>(() => FileHelper.RenameFile("relative.txt", "e.txt"));
        }

        [Fact]
        public void SendMailDeliversToTheSmtpServer()
        {
            // A unique subject lets DeliveryTests.Mail find this one message.
            string subject = "helper-" + Guid.NewGuid().ToString("N");

            // STARTTLS with the test server's own certificate
            string certificate = new System.Security.Cryptography.X509Certificates.X509Certificate(Environment.GetEnvironmentVariable("VELVETIA_SMTP_CERT")).GetCertHashString();
            bool overTls = false;
            // The callback returns whether the server's certificate hash equals the expected one.
            // That both accepts the connection only on a match and records that TLS took place.
            // The callback is process-wide, so the finally block clears it.
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => overTls = cert.GetCertHashString() == certificate;
            try
            {
                // Arguments are sender, recipient, subject, HTML body, SMTP host, user name and
                // password.
                EMailHelper.SendMail("app@velvetia.test", "ops@velvetia.test", subject, "<p>hello mail</p>", "127.0.0.1", "user", "password");
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = null;
            }

            Assert.True(overTls);
            string mail = DeliveryTests.Mail(subject);
            Assert.Contains("From: app@velvetia.test", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("<p>hello mail</p>", mail);
        }

        [Fact]
        public void NetCommandsCheckPingFtpTcpAndUdp()
        {
            long time;
            // Ping returns the IPStatus and puts the round-trip time, never negative, in the out
            // value.
            Assert.Equal(System.Net.NetworkInformation.IPStatus.Success, NetCommandHelper.Ping("127.0.0.1", out time));
            Assert.True(time >= 0);

            FtpStatusCode status;
            string message;
            // On success CheckFtp leaves message empty. A wrong password gives a message
            // containing 530 and status NotLoggedIn.
            Assert.True(NetCommandHelper.CheckFtp("ftp://127.0.0.1:2121/", "velvetia", "velvetia", out status, out message));
            Assert.Equal("", message);
            Assert.False(NetCommandHelper.CheckFtp("ftp://127.0.0.1:2121/", "velvetia", "wrong", out status, out message));
            Assert.Contains("530", message);
            Assert.Equal(FtpStatusCode.NotLoggedIn, status);
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(NetCommandHelper.CheckTcp("127.0.0.1", port, out message));
            using (Socket accepted = listener.AcceptSocket())
            {
                accepted.ReceiveTimeout = 5000;
                // Receive returning 0 means CheckTcp connected and then closed its side. The
                // 5-second timeout keeps a socket left open from hanging the test.
                Assert.Equal(0, accepted.Receive(new byte[1]));
            }
            listener.Stop();
            // With the listener stopped, nothing answers on the port. CheckFtp's message then
            // starts with "+Error^$^" instead of an FTP reply, and CheckTcp fails with a non-empty
            // message.
            Assert.False(NetCommandHelper.CheckFtp("ftp://127.0.0.1:" + port + "/", "velvetia", "velvetia", out status, out message));
            Assert.StartsWith("+Error^$^", message);
            Assert.False(NetCommandHelper.CheckTcp("127.0.0.1", port, out message));
            Assert.NotEqual("", message);
            // CheckUdp reports false while nothing is bound to the port and true once a UdpClient
            // holds it.
            Assert.False(NetCommandHelper.CheckUdp("127.0.0.1", port, out message));
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Assert.True(NetCommandHelper.CheckUdp("127.0.0.1", ((IPEndPoint)udp.Client.LocalEndPoint).Port, out message));
            }
        }

        [Theory]
        [InlineData(CryptoType.DES)]
        [InlineData(CryptoType.TDES)]
        [InlineData(CryptoType.Rijndael)]
        [InlineData(CryptoType.RC2)]
        public void CryptographyDecryptsWhatItEncrypts(CryptoType type)
        {
            // With no Key or Iv set, the same instance encrypts and decrypts, so it must keep
            // whatever key it used. Encrypted is the string form of the cipher.
            Cryptography generated = new Cryptography { CryptoType = type };
            generated.Encrypt("秘密 text");
            string cipher = generated.Encrypted;
            generated.Decrypt(cipher);
            Assert.Equal("秘密 text", generated.Decrypted);

            // A framework instance of the matching algorithm supplies a Key and IV of valid sizes
            // for that type.
            SymmetricAlgorithm algorithm = type == CryptoType.DES ? (SymmetricAlgorithm)DES.Create() : type == CryptoType.TDES ? TripleDES.Create() : type == CryptoType.RC2 ? (SymmetricAlgorithm)RC2.Create() : Rijndael.Create();
            Cryptography given = new Cryptography { CryptoType = type, Key = algorithm.Key, Iv = algorithm.IV };
            given.Encrypt(new byte[] { 1, 2, 3 });
            given.Decrypt(given.EncryptedToByte);
            Assert.Equal(new byte[] { 1, 2, 3 }, given.DecryptedToByte);

            // 10000 bytes span many cipher blocks.
            byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            MemoryStream encrypted = new MemoryStream();
            given.EncryptStream(new MemoryStream(data), encrypted);
            MemoryStream decrypted = new MemoryStream();
            given.DecryptStream(new MemoryStream(encrypted.ToArray()), decrypted);
            Assert.Equal(data, decrypted.ToArray());
            encrypted = new MemoryStream();
            // Encryption starts at the stream's current position, so only bytes 10 to 9999 are
            // encrypted. Decryption also starts at position 10, so the ten zero bytes put in front
            // of the cipher are skipped.
            given.EncryptStream(new MemoryStream(data) { Position = 10 }, encrypted);
            decrypted = new MemoryStream();
            given.DecryptStream(new MemoryStream(new byte[10].Concat(encrypted.ToArray()).ToArray()) { Position = 10 }, decrypted);
            Assert.Equal(data.Skip(10), decrypted.ToArray());

            // Keys 1..n and 101..n+100 differ. Decrypting with the wrong one throws
            // ApplicationException instead of returning bad text.
            Cryptography right = new Cryptography { CryptoType = type, Key = Enumerable.Range(1, algorithm.Key.Length).Select(i => (byte)i).ToArray(), Iv = new byte[algorithm.IV.Length] };
            right.Encrypt("秘密 text");
            Cryptography wrong = new Cryptography { CryptoType = type, Key = Enumerable.Range(101, algorithm.Key.Length).Select(i => (byte)i).ToArray(), Iv = new byte[algorithm.IV.Length] };
            Assert.Throws<ApplicationException>(() => wrong.Decrypt(right.Encrypted));
        }

        [Fact]
        public void HashesGiveTheKnownDigests()
        {
            // The lowercase hex digests of "abc" for each algorithm.
            Dictionary<HashType, string> known = new Dictionary<HashType, string>
            {
                { HashType.MD5, "900150983cd24fb0d6963f7d28e17f72" },
                { HashType.SHA1, "a9993e364706816aba3e25717850c26c9cd0d89d" },
                { HashType.SHA256, "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad" },
                { HashType.SHA384, "cb00753f45a35e8bb5a03d699ac65007272c32ab0eded1631a8b605a43ff5bed8086072ba1e7cc2358baeca134c825a7" },
                { HashType.SHA512, "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f" },
            };
            foreach (KeyValuePair<HashType, string> pair in known)
            {
                Hash hash = new Hash { HashType = pair.Key };
                hash.ComputeHash("abc");
                Assert.Equal(pair.Value, Hex(hash.HashedToByte));
                // Hashed is the Base64 form of HashedToByte.
                Assert.Equal(Convert.ToBase64String(hash.HashedToByte), hash.Hashed);
            }

            Hash hmac = new Hash { HashType = HashType.HMACSHA1 };
            // The keyed types take the key first: 20 bytes of 0x0b over "Hi There" must give this
            // HMAC-SHA1 value.
            hmac.ComputeHashBySecyrity(Enumerable.Repeat((byte)0x0b, 20).ToArray(), "Hi There");
            Assert.Equal("b617318655057264e28bc0b6fb378c8ef146be00", Hex(hmac.HashedToByte));
            byte[] macKey = Enumerable.Range(1, 24).Select(i => (byte)(i * 7)).ToArray();
            Hash mac = new Hash { HashType = HashType.MACTripleDES };
            mac.ComputeHashBySecyrity(macKey, "abc");
            // Matches the framework's MACTripleDES over the UTF-8 bytes, so ComputeHashBySecyrity
            // encodes text as UTF-8.
            Assert.Equal(Hex(new MACTripleDES(macKey).ComputeHash(Encoding.UTF8.GetBytes("abc"))), Hex(mac.HashedToByte));

            // These web and SecurityHelper forms return uppercase hex, unlike the lowercase Hex
            // above.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Hash.ComputeHashByWeb("abc", "MD5"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", SecurityHelper.GetMD5("abc"));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", SecurityHelper.GetSHA1("abc"));
            // Reading Hashed before any ComputeHash throws ApplicationException.
            Assert.Throws<ApplicationException>(() => new Hash().Hashed);
        }

        public class Sample
        {
            public int X { get; set; }
            public string Label { get; set; }
            public List<string> Tags { get; set; }
        }

        [Fact]
        public void JsonHelperRoundTripsAndRejectsMalformedJson()
        {
            string json = JsonHelper.GetJson(new Sample { X = 3, Label = "名", Tags = new List<string> { "a", "b" } });
            Sample back = JsonHelper.ParseFromJson<Sample>(json);

            // Properties come out in declaration order, and the non-ASCII label is written as the
            // character itself, not escaped.
            Assert.Equal("{\"X\":3,\"Label\":\"名\",\"Tags\":[\"a\",\"b\"]}", json);
            Assert.Equal(new[] { "a", "b" }, back.Tags);
            Assert.Equal("名", back.Label);
            // ThrowsAny also accepts exceptions derived from ArgumentException.
            Assert.ThrowsAny<ArgumentException>(() => JsonHelper.ParseFromJson<Sample>("not json"));
        }

        [Fact]
        public void ObjectInfoAndTimeSpans()
        {
            Sample sample = new Sample { X = 3 };
            string nl = Environment.NewLine;
            // Each property gives a "Name: [value]" line ending in NewLine. A null property shows
            // as [NoThisPropertyInfo], and a null object gives "".
            Assert.Equal("X: [3]" + nl + "Label: [NoThisPropertyInfo]" + nl + "Tags: [NoThisPropertyInfo]" + nl, ObjectHelper.BuildObjectInfo(sample));
            // The lists are comma-wrapped names. ",label," still excludes Label, so names match
            // without regard to case.
            Assert.Equal("X: [3]" + nl, ObjectHelper.BuildObjectInfoWithNoList(sample, ",label,Tags,"));
            Assert.Equal("Label: [NoThisPropertyInfo]" + nl, ObjectHelper.BuildObjectInfoWithContainList(sample, ",Label,"));
            Assert.Equal("", ObjectHelper.BuildObjectInfo(null));

            DateTime begin = new DateTime(2026, 1, 1, 10, 0, 0);
            // 1.5 s is 1500 ms, and swapping begin and end gives a negative -1.5 s.
            Assert.Equal(1500, TimeSpanHelper.GetTotalMilliseconds(begin, begin.AddSeconds(1.5)));
            Assert.Equal(-1.5, TimeSpanHelper.GetTotalSeconds(begin.AddSeconds(1.5), begin));
            // The long overloads take Stopwatch ticks: Frequency * 5 / 2 ticks is 2.5 s, or 2500
            // ms.
            Assert.Equal(2.5, TimeSpanHelper.GetTotalSeconds(0, System.Diagnostics.Stopwatch.Frequency * 5 / 2));
            Assert.Equal(2500, TimeSpanHelper.GetTotalMilliseconds(0, System.Diagnostics.Stopwatch.Frequency * 5 / 2));
            // The one-argument overloads measure from the given stamp or DateTime up to now, so
            // the 120 ms sleep must show between 100 ms and 5 s.
            long stamp = TimeSpanHelper.NowTimestamp();
            DateTime now = DateTime.Now;
            Thread.Sleep(120);
            Assert.InRange(TimeSpanHelper.GetTotalMilliseconds(stamp), 100, 5000);
            Assert.InRange(TimeSpanHelper.GetTotalSeconds(now), 0.1, 5);
        }

        [Fact]
        public void WebSpiderReadsAPageAndPullsItsParts()
        {
            // HttpListener cannot ask for port 0, so a TcpListener finds a free port and is
            // stopped to leave it for the HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            List<string> agents = new List<string>();
            // Serves the same page to every request and records each User-Agent. After
            // listener.Close, GetContext throws, and the empty catch ends the thread.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        agents.Add(context.Request.UserAgent ?? "");
                        // Two li items split by a newline, the second padded with spaces, then two
                        // links, giving the patterns below something to match.
                        byte[] page = Encoding.UTF8.GetBytes("<ul><li>一</li>\n<li> 二 </li></ul><a href=\"/x\">X</a><a href=\"/y\">Y</a>");
                        context.Response.ContentLength64 = page.Length;
                        context.Response.OutputStream.Write(page, 0, page.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }).Start();
            string html;
            try
            {
                // The first call sends no User-Agent, so agents[0] is empty. The calls with true
                // send one starting with "Mozilla/".
                html = WebSpiderHelper.GetPageHtml("http://127.0.0.1:" + port + "/");
                // four in a row: each call gives its connection back
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(html, WebSpiderHelper.GetPageHtml("http://127.0.0.1:" + port + "/", "utf-8", true));
                }
            }
            finally
            {
                listener.Close();
            }

            Assert.Equal("", agents[0]);
            Assert.StartsWith("Mozilla/", agents[1]);
            // The index selects a capture: 0 is the whole match, so the tags and spaces are
            // trimmed off here, and 1 is the first {content}.
            Assert.Equal("二", WebSpiderHelper.GetValue(html, "<li>{blank}二{blank}</li>", 0).Trim('<', '/', 'l', 'i', '>', ' '));
            Assert.Equal("一", WebSpiderHelper.GetValue(html, "<li>{content}</li>", 1));
            // GetValues returns the first match's captures in order: {blank} is captured too (the
            // "\n"), and {content} keeps the spaces around 二.
            Assert.Equal(new[] { "一", "\n", " 二 " }, WebSpiderHelper.GetValues(html, "<li>{content}</li>{blank}<li>{content}</li>"));
            // GetMultiValues returns one list per match, each holding that match's captures in
            // order.
            List<List<string>> links = WebSpiderHelper.GetMultiValues(html, "<a href=\"{content}\">{content}</a>");
            Assert.Equal(new[] { "/x", "X" }, links[0]);
            Assert.Equal(new[] { "/y", "Y" }, links[1]);
            // CheckValidationResult accepts the certificate with SslPolicyErrors.None and rejects
            // it on a name mismatch.
            Assert.True(WebServiceHelper.CheckValidationResult(null, null, null, SslPolicyErrors.None));
            Assert.False(WebServiceHelper.CheckValidationResult(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        }
    }
}
