/*
 * Sends GET or POST requests through HttpWebRequest and writes each response body to a file. All
 * four public methods go through CreateRequest, which sets the method and timeouts and lets an
 * optional IAuthenticationHandler change the request. Then SaveResponse sends the request and
 * copies the response body. The overloads without a handler pass null, so no authorization is
 * added. Post reads its whole body from a file and sends it as text/xml.
 */
using System;
using System.IO;
using System.Net;
using TeltaTro.MelsaNex.MiLiApiClient.Ogc;

namespace TeltaTro.MelsaNex.micm
{
    /// <summary>
    /// Sends web requests, authorized by an authentication handler where one is given, and saves their responses to a file.
    /// </summary>
    public class CredentialManager
    {
        /// <summary>
        /// The class has no fields, so this one shared instance serves every caller.
        /// </summary>
        public static CredentialManager DefaultCredentialManager { get; } = new CredentialManager();

        public void Get(IntPtr hwndOwner, Uri uri, int requestTimeout, int readWriteTimeout, string responseFilename)
        {
            Get(hwndOwner, uri, null, requestTimeout, readWriteTimeout, responseFilename);
        }

        public void Get(IntPtr hwndOwner, Uri uri, IAuthenticationHandler authenticationHandler, int requestTimeout, int readWriteTimeout, string responseFilename)
        {
            var request = CreateRequest("GET", uri, authenticationHandler, requestTimeout, readWriteTimeout);
            SaveResponse(request, responseFilename);
        }

        public void Post(IntPtr hwndOwner, Uri uri, int requestTimeout, int readWriteTimeout, string postFilename, string responseFilename)
        {
            Post(hwndOwner, uri, null, requestTimeout, readWriteTimeout, postFilename, responseFilename);
        }

        public void Post(IntPtr hwndOwner, Uri uri, IAuthenticationHandler authenticationHandler, int requestTimeout, int readWriteTimeout, string postFilename, string responseFilename)
        {
            var request = CreateRequest("POST", uri, authenticationHandler, requestTimeout, readWriteTimeout);
            request.ContentType = "text/xml";
            // The whole file is read into memory. Its length becomes ContentLength, which has to
            // be set before GetRequestStream opens the request stream.
            byte[] body = File.ReadAllBytes(postFilename);
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            SaveResponse(request, responseFilename);
        }

        private static HttpWebRequest CreateRequest(string method, Uri uri, IAuthenticationHandler authenticationHandler, int requestTimeout, int readWriteTimeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.Timeout = requestTimeout;
            request.ReadWriteTimeout = readWriteTimeout;

            // buffered, so that the body of an error response can be read from its start
            request.AllowReadStreamBuffering = true;

            // The handler runs after the method and timeouts are set, so anything it changes on
            // the request takes effect.
            if (null != authenticationHandler)
            {
                authenticationHandler.AuthorizeRequest(request);
            }
            return request;
        }

        private static void SaveResponse(HttpWebRequest request, string responseFilename)
        {
            // GetResponse sends the request and throws WebException on an error status. The
            // response file is created only after it returns, so a failed request leaves no new
            // file.
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var file = File.Create(responseFilename))
            {
                stream.CopyTo(file);
            }
        }
    }
}
