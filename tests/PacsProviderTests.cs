/*
 * Starts a websocket-sharp server on loopback, plain on 8666 or TLS on 8668. Every message the
 * peer gets goes into a blocking queue that the test thread reads with a timeout. Constructing a
 * provider is enough for the peer to receive "RayClient" first. The tests check how a query reply
 * is parsed, the placeholder given when the list is empty, and which fields SetReport sends. The
 * TLS certificate is made once with openssl and kept for the whole process.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using FenleVia.Communication;
using FenleVia.ICommunication;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WSPacsProvider (ws://localhost:8666/fenlevia) and WSSPacsProvider (wss://localhost:8668/fenlevia)
    /// against a local peer at /fenlevia that records what it gets and answers "query" with Reply.
    /// </summary>
    public class PacsProviderTests : IDisposable
    {
        /// <summary>
        /// websocket-sharp creates one Peer per connection through the factory in Start, which
        /// gives it this test so its messages land in that test's queue.
        /// </summary>
        class Peer : WebSocketBehavior
        {
            public PacsProviderTests Test;
            protected override void OnMessage(MessageEventArgs e)
            {
                Test.received.Add(e.Data);
                // Only "query" gets an answer, and only when the test has set Reply.
                if (e.Data == "query" && Test.Reply != null) Send(Test.Reply);
            }
        }

        /// <summary>
        /// The queue is filled on server threads and read on the test thread, which blocks until a
        /// message arrives.
        /// </summary>
        readonly BlockingCollection<string> received = new BlockingCollection<string>();
        string Reply;
        WebSocketServer server;
        /// <summary>
        /// Shared by both TLS theory rows, so openssl runs at most once per process.
        /// </summary>
        static X509Certificate2 cert;

        DataProviderBase Start(bool secure)
        {
            server = new WebSocketServer(IPAddress.Loopback, secure ? 8668 : 8666, secure);
            if (secure) server.SslConfiguration.ServerCertificate = cert ??= Certificate();
            server.AddWebSocketService("/fenlevia", () => new Peer { Test = this });
            server.Start();
            // No call is made on the provider before the "RayClient" check.
            DataProviderBase provider = secure ? new WSSPacsProvider() : new WSPacsProvider();
            Assert.Equal("RayClient", Next());
            return provider;
        }

        // A self-signed certificate for localhost made with openssl, in a PKCS#12 form Mono can read.
        static X509Certificate2 Certificate()
        {
            var dir = Path.Combine(Path.GetTempPath(), "pacs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 1 -subj /CN=localhost");
            OpenSsl(dir, "pkcs12 -export -inkey k.pem -in c.pem -out c.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            var result = new X509Certificate2(Path.Combine(dir, "c.pfx"), "pw");
            Directory.Delete(dir, true);
            return result;
        }

        static void OpenSsl(string dir, string args)
        {
            // Standard error is read to the end before WaitForExit so a full pipe cannot stall
            // openssl, and the text is reused as the failure message.
            using var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardError = true });
            var error = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, error);
        }

        /// <summary>
        /// Gives null when nothing arrives within 5 seconds.
        /// </summary>
        string Next() => received.TryTake(out var message, 5000) ? message : null;

        public void Dispose() => server?.Stop();

        [Theory]
        [InlineData(false, "045岁", "0岁")]
        [InlineData(true, "45", "0")]
        public async Task QueryReturnsTheExamListThePeerAnswers(bool secure, string age1, string age2)
        {
            Reply = "[{\"name\":\"张三\",\"age\":\"045岁\",\"examId\":\"E1\"},{\"Name\":\"李四\",\"Age\":\"0岁\",\"ExamId\":\"E2\"}]";
            var provider = Start(secure);
            var list = await provider.GetPacsInfoAsync();
            Assert.Equal("query", Next());
            Assert.Equal(new[] { "张三|E1|" + age1, "李四|E2|" + age2 }, list.Select(p => p.Name + "|" + p.ExamId + "|" + p.Age));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task NoListInTimeGivesThePlaceholder(bool secure)
        {
            // An empty list; the provider must still finish within 4 seconds and give one
            // placeholder entry.
            Reply = "[]";
            var provider = Start(secure);
            var task = provider.GetPacsInfoAsync();
            // Assert.Same passes only when the provider's task, not the delay, finished first.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(4000)));
            Assert.Equal("无信息|DFT00001", string.Join(",", (await task).Select(p => p.Name + "|" + p.ExamId)));
        }

        [Theory]
        [InlineData(false, "{type:'set_report',samples_pid:'结论\\n正常',order_id:'所见\\r\\nC:\\\\new',status:'S1'}")]
        [InlineData(true, "{action:'set_report',Impression:'结论\\r\\n正常',Comment:'所见\\r\\nC:\\\\new',ueid:'S1',clientToken:'S1',txtFmt:2,hasIndent:1}")]
        public void SetReportSendsTheReportFields(bool secure, string expected)
        {
            var provider = Start(secure);
            provider.SetReport("{\"dfe\":\"结论\\n正常\",\"dce\":\"所见\\r\\nC:\\\\new\",\"sn\":\"S1\",\"txtFmt\":\"2\",\"hasIndent\":\"1\"}");
            var sent = JObject.Parse(Next());
            // DeepEquals ignores property order, and the sent JSON becomes the failure message.
            Assert.True(JToken.DeepEquals(JObject.Parse(expected), sent), sent.ToString());
        }
    }
}
