/*
 * Checks the string, message and web extension methods from the outside. Messages are written out
 * and loaded into a fresh instance, and the fields are compared. Malformed input must raise
 * HandlerException with status 500. JSON holding non-ASCII text must survive while a provider maps
 * code page 0 to Latin-1. Web responses come from a local HttpListener on a port chosen at run
 * time.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using GALLANIX.WebServer.ExtensionMethods;
using GALLANIX.WebServer.Handlers;
using Xunit;

namespace CVWebHandlerBase.Tests {
    public class Order : CSMessageBase {
        public string name;
        public int count;
    }

    [DataContract]
    public class Note {
        [DataMember]
        public string text;
    }

    // What a host that registers the code-page encodings gets for code page 0 on Windows: its ANSI code page.
    public class AnsiCodePageZero : EncodingProvider {
        /// <summary>
        /// Returning null for every other code page and for every name leaves those lookups to the
        /// other registered providers.
        /// </summary>
        public override Encoding GetEncoding(int codepage) => codepage == 0 ? Encoding.Latin1 : null;
        public override Encoding GetEncoding(string name) => null;
    }

    public class CVExtensionsTests {
        [Fact]
        public void XmlRoundTripFillsTheInstanceAndMalformedXmlThrows() {
            Order loaded = new Order();
            // The less-than sign and the ampersand in the name make the round trip depend on XML
            // escaping.
            loaded.LoadXML(new Order { name = "a < b & c", count = 3 }.ToXML());
            Assert.Equal("a < b & c", loaded.name);
            Assert.Equal(3, loaded.count);
            // The XML is cut off inside an element, and the test expects HandlerException with
            // status 500, not an XmlException.
            HandlerException ex = Assert.Throws<HandlerException>(() => loaded.LoadXML("<Order><name>"));
            Assert.Equal(HttpStatusCode.InternalServerError, ex.StatusCode);
        }

        [Fact]
        public void JsonRoundTripFillsTheInstanceAndMalformedJsonThrows() {
            Order loaded = new Order();
            // The embedded quotes make the round trip depend on JSON escaping.
            loaded.LoadJson(new Order { name = "x \"y\"", count = 4 }.ToJson());
            Assert.Equal("x \"y\"", loaded.name);
            Assert.Equal(4, loaded.count);
            HandlerException ex = Assert.Throws<HandlerException>(() => loaded.LoadJson("{\"name\":"));
            Assert.Equal(HttpStatusCode.InternalServerError, ex.StatusCode);
        }

        [Fact]
        public void JsonHelperRoundTripsNonAscii() {
            // Registration is process-wide, and after it code page 0 resolves to Latin-1, which
            // cannot represent the Japanese text; the assertion still expects that text back
            // unchanged.
            Encoding.RegisterProvider(new AnsiCodePageZero());
            string json = JsonHelper.Serialize(new Note { text = "Grüße, 東京" });
            Assert.Equal("Grüße, 東京", JsonHelper.Deserialize<Note>(json).text);
        }

        [Fact]
        public void IgnoreCaseComparisons() {
            Assert.True("Hello".EqualsIgnoreCase("hELLO"));
            Assert.False("Hello".EqualsIgnoreCase("Help"));
            // "o wO" spans the space between the words, so this checks a case-insensitive
            // substring match, not a word match.
            Assert.True("Hello World".ContainsIgnoreCase("o wO"));
            Assert.False("Hello World".ContainsIgnoreCase("worlds"));
        }

#pragma warning disable SYSLIB0014
        [Fact]
        public void GetWebResponseNoThrowReturnsErrorResponses() {
            int port = FreePort();
            using (HttpListener listener = new HttpListener()) {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                foreach (HttpStatusCode code in new[] { HttpStatusCode.NotFound, HttpStatusCode.OK }) {
                    // The answer is set up before the request is sent. GetContextAsync completes
                    // when the request arrives, and the continuation then replies with the current
                    // status code.
                    Task answer = listener.GetContextAsync().ContinueWith(t => {
                        t.Result.Response.StatusCode = (int)code;
                        t.Result.Response.Close();
                    });
                    using (HttpWebResponse response = ((HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/")).GetWebResponseNoThrow()) {
                        Assert.Equal(code, response.StatusCode);
                        // The test expects IsSuccessStatusCode to be true here only for 200 and
                        // false for 404.
                        Assert.Equal(code == HttpStatusCode.OK, response.IsSuccessStatusCode());
                    }
                    // Waiting makes sure this reply has finished before the loop sends its next
                    // request, and it also raises any failure from the continuation.
                    answer.Wait();
                }
            }
            // Nothing listens on a second free port, so the connection is refused; with no HTTP
            // response to return, the call is still expected to throw WebException.
            Assert.Throws<WebException>(() => ((HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + FreePort() + "/")).GetWebResponseNoThrow());
        }
#pragma warning restore SYSLIB0014

        /// <summary>
        /// Binding to port 0 lets the operating system pick a free loopback port, which is read and
        /// then released for the caller to use.
        /// </summary>
        private static int FreePort() {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
