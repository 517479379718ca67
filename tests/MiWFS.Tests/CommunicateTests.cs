/*
 * Runs WfsGetCapabilitiesRequest and WfsCommunicate against a local HTTP server and checks what is
 * sent and how responses and errors come back. TestServer records every request and answers
 * through a function each test supplies, and the tests inspect Requests after their calls return.
 * The cases cover building the GetCapabilities URL, posting a file, exception reports, other HTTP
 * errors, a refused URI scheme, and token sign-in with its cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using TeltaTro.MelsaNex.MiWFS;
using Xunit;

namespace TeltaTro.MelsaNex.MiWFS.Tests
{
    public class CommunicateTests
    {
        /// <summary>
        /// An OWS 1.1 report whose ExceptionText, Bad type, is expected to become the message of
        /// the raised exception.
        /// </summary>
        private const string ExceptionReport = "<ExceptionReport xmlns='http://www.opengis.net/ows/1.1'><Exception><ExceptionText>Bad type</ExceptionText></Exception></ExceptionReport>";
        /// <summary>
        /// A non-zero owner handle passed to every constructor; the tests do nothing else with it.
        /// </summary>
        private static readonly IntPtr _hwndOwner = new IntPtr(1);

        /// <summary>
        /// An HTTP server on 127.0.0.1 that records each request and answers it as a test says.
        /// </summary>
        private sealed class TestServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            /// <summary>
            /// Gets the request and its already-read body text and returns the status code and the
            /// body to send back as UTF-8.
            /// </summary>
            private readonly Func<HttpListenerRequest, string, (int Status, string Body)> _answer;

            /// <summary>
            /// One tuple per received request in arrival order; Serve adds under a lock on the list
            /// itself.
            /// </summary>
            public List<(string Method, string PathAndQuery, string ContentType, string Authorization, string Body)> Requests = new List<(string, string, string, string, string)>();

            public TestServer(Func<HttpListenerRequest, string, (int, string)> answer)
            {
                // Binding to port 0 lets the system pick a free port; the TcpListener is stopped
                // at once so that HttpListener can take that port under its prefix.
                var port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                _answer = answer;
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Serving runs in the background, so the constructor returns as soon as the
                // listener has started.
                Task.Run(Serve);
            }

            public string Url { get; }

            private async Task Serve()
            {
                // Closing the listener in Dispose ends this loop.
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // The body is read before answering so that Requests holds it and the answer
                    // function can parse a form from it.
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (Requests)
                    {
                        Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Request.ContentType, context.Request.Headers["Authorization"], body));
                    }
                    var (status, answer) = _answer(context.Request, body);
                    context.Response.StatusCode = status;
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        [Fact]
        public void GetCapabilitiesRequestGetsCleanedUrlAndSavesResponse()
        {
            using (var server = new TestServer((request, body) => (200, "<WFS_Capabilities/>")))
            {
                // The URL carries an encoded space and the REQUEST and version parameters of
                // another request; 590 expects map kept with its space as +, those two dropped,
                // and SERVICE, REQUEST=GetCapabilities and VERSION=2.0.0 appended. The last three
                // nulls mean no token sign-in.
                var request = new WfsGetCapabilitiesRequest(server.Url + "wfs?map=a%20b&REQUEST=GetMap&version=1.3.0", _hwndOwner, new Version(2, 0, 0), 5000, 5000, null, null, null);
                string responseFile = Path.GetTempFileName();
                request.WfsCommunicate.Get(responseFile);

                Assert.Equal("<WFS_Capabilities/>", File.ReadAllText(responseFile));
                var (method, pathAndQuery, _, _, _) = Assert.Single(server.Requests);
                Assert.Equal("GET", method);
                Assert.Equal("/wfs?map=a+b&SERVICE=WFS&REQUEST=GetCapabilities&VERSION=2.0.0", pathAndQuery);
            }
        }

        [Fact]
        public void PostSendsPostFileAndDeletesItUnlessKept()
        {
            using (var server = new TestServer((request, body) => (200, "<FeatureCollection/>")))
            {
                // The last three arguments are the token URL, user name and password, as the
                // sign-in test shows; null leaves requests without Authorization.
                var communicate = new WfsCommunicate(server.Url + "wfs", _hwndOwner, 5000, 5000, null, null, null);
                string postFile = CapabilitiesTests.WriteFile("<GetFeature/>");
                string responseFile = Path.GetTempFileName();

                // The third argument true keeps the post file after sending; false deletes it, so
                // the second call leaves no file. Both posts send the same body as text/xml.
                communicate.Post(postFile, responseFile, true);
                Assert.True(File.Exists(postFile));
                communicate.Post(postFile, responseFile, false);
                Assert.False(File.Exists(postFile));

                Assert.Equal("<FeatureCollection/>", File.ReadAllText(responseFile));
                Assert.All(server.Requests, r => Assert.Equal(("POST", "text/xml", "<GetFeature/>"), (r.Method, r.ContentType, r.Body)));
            }
        }

        [Theory]
        [InlineData(200)]
        [InlineData(400)]
        public void ExceptionReportRaisesWithItsText(int status)
        {
            // A report body raises the report exception with its text both under status 200 and
            // under status 400.
            using (var server = new TestServer((request, body) => (status, ExceptionReport)))
            {
                var communicate = new WfsCommunicate(server.Url, _hwndOwner, 5000, 5000, null, null, null);
                var ex = Assert.Throws<WfsCommunicate.WfsExceptionReportException>(() => communicate.Get(Path.GetTempFileName()));
                Assert.Equal("Bad type", ex.Message);
            }
        }

        [Fact]
        public void OtherHttpErrorsAndUrisRaise()
        {
            // The same report body under 404 gives the general WfsCommunicateException wrapping
            // the WebException instead, so the body is not read as a report for this status.
            using (var server = new TestServer((request, body) => (404, ExceptionReport)))
            {
                var communicate = new WfsCommunicate(server.Url, _hwndOwner, 5000, 5000, null, null, null);
                var ex = Assert.Throws<WfsCommunicate.WfsCommunicateException>(() => communicate.Get(Path.GetTempFileName()));
                Assert.IsType<WebException>(ex.InnerException);
            }
            // A non-HTTP scheme is refused in the constructor, before any request is made.
            Assert.Throws<WfsCommunicate.WfsUriException>(() => new WfsCommunicate("ftp://h/wfs", _hwndOwner, 5000, 5000, null, null, null));
        }

        [Fact]
        public void TokenSignInAuthorizesRequestsAndIsCachedPerHostAndUser()
        {
            // The token path accepts two user and password pairs and issues t- plus the user name
            // as token; any other path accepts any bearer token starting with t-.
            using (var server = new TestServer((request, body) =>
            {
                if ("/token" == request.Url.AbsolutePath)
                {
                    var form = HttpUtility.ParseQueryString(body);
                    var user = (form["username"], form["password"]);
                    bool signedIn = "password" == form["grant_type"] && (("anna", "secret") == user || ("bert", "pass") == user);
                    return signedIn ? (200, "{\"access_token\":\"t-" + form["username"] + "\"}") : (401, "");
                }
                return (true == request.Headers["Authorization"]?.StartsWith("Bearer t-")) ? (200, "<FeatureCollection/>") : (401, "");
            }))
            {
                string tokenUrl = server.Url + "token";
                // A wrong password makes the token service answer 401, which surfaces as
                // WfsCommunicateException whose inner WebException still holds that 401 response.
                var refused = Assert.Throws<WfsCommunicate.WfsCommunicateException>(() => new WfsCommunicate(server.Url + "wfs", _hwndOwner, 5000, 5000, tokenUrl, "anna", "wrong").Get(Path.GetTempFileName()));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)((WebException)refused.InnerException).Response).StatusCode);

                // Two separate WfsCommunicate instances with the same host and credentials sign in
                // only once, so the token cache outlives each instance.
                new WfsCommunicate(server.Url + "wfs", _hwndOwner, 5000, 5000, tokenUrl, "anna", "secret").Get(Path.GetTempFileName());
                new WfsCommunicate(server.Url + "wfs", _hwndOwner, 5000, 5000, tokenUrl, "anna", "secret").Get(Path.GetTempFileName());

                new WfsCommunicate(server.Url + "wfs", _hwndOwner, 5000, 5000, tokenUrl, "bert", "pass").Get(Path.GetTempFileName());

                // Traced: refused sign-in, sign-in for the first user, two WFS calls sharing that
                // token, then a new sign-in for the second user and its WFS call; the refused
                // attempt left nothing cached, so the next call signed in again.
                Assert.Equal(new[] { "/token", "/token", "/wfs", "/wfs", "/token", "/wfs" }, server.Requests.ConvertAll(r => r.PathAndQuery));
                // Index 3 is the second WFS call of the first user and index 5 the second user's
                // call, each with its own token.
                Assert.Equal(("Bearer t-anna", "Bearer t-bert"), (server.Requests[3].Authorization, server.Requests[5].Authorization));
            }
        }
    }
}
