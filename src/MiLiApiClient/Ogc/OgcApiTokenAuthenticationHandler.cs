using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;

namespace TeltaTro.MelsaNex.MiLiApiClient.Ogc
{
    /// <summary>
    /// Signs in with a user name and password at a token service and sends the access token as a bearer token.
    /// Tokens are cached per service host, token service and credentials.
    /// </summary>
    public class OgcApiTokenAuthenticationHandler : IAuthenticationHandler
    {
        /// <summary>
        /// Shared by every handler instance, so two handlers with the same host, token service and
        /// credentials reuse one token. The password is part of the key, so a changed password
        /// signs in again. Entries stay until ClearCachedCredentials is called for their host.
        /// </summary>
        private static readonly ConcurrentDictionary<(string Host, string TokenUri, string Username, string Password), string> _tokens = new ConcurrentDictionary<(string, string, string, string), string>();

        private readonly string _tokenUri;
        private readonly string _username;
        private readonly string _password;

        public OgcApiTokenAuthenticationHandler(string tokenUri, string username, string password)
        {
            _tokenUri = tokenUri;
            _username = username;
            _password = password;
        }

        public void AuthorizeRequest(HttpWebRequest request)
        {
            // Authority includes the port, so the same user on two hosts or ports signs in twice.
            // If RequestToken throws, nothing is cached and the next request tries the sign-in
            // again.
            string token = _tokens.GetOrAdd((request.RequestUri.Authority, _tokenUri, _username, _password), key => RequestToken());
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
        }

        /// <summary>
        /// Drops the cached tokens of a host, so that its next request signs in again.
        /// </summary>
        public static void ClearCachedCredentials(Uri hostUri)
        {
            // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside this loop
            // is allowed.
            foreach (var key in _tokens.Keys)
            {
                if (key.Host == hostUri.Authority)
                {
                    _tokens.TryRemove(key, out _);
                }
            }
        }

        private string RequestToken()
        {
            var request = (HttpWebRequest)WebRequest.Create(_tokenUri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // Escaping keeps an '&' or '=' in a user name or password from splitting the form
            // fields.
            byte[] body = Encoding.UTF8.GetBytes("grant_type=password&username=" + Uri.EscapeDataString(_username) + "&password=" + Uri.EscapeDataString(_password));
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            // a refused sign-in throws its WebException
            using (var response = request.GetResponse())
            using (var document = JsonDocument.Parse(response.GetResponseStream()))
            {
                return document.RootElement.GetProperty("access_token").GetString();
            }
        }
    }
}
