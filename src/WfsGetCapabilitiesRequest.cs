/*
 * Builds the URLs for a WFS GetCapabilities request. For GET, the service, request and version
 * pairs go into the query string. For POST, only the cleaned URL is used.
 */
using System;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// A WFS GetCapabilities request.
    /// </summary>
    public class WfsGetCapabilitiesRequest : WfsRequest
    {
        public WfsGetCapabilitiesRequest(string url, IntPtr hwndOwner, Version version, int requestTimeout, int readWriteTimeout, string tokenUrl, string username, string password)
            : base("GetCapabilities", url, hwndOwner, version, requestTimeout, readWriteTimeout, tokenUrl, username, password)
        {
        }

        public override string GetUrl
        {
            get
            {
                string url = CleanUrl(_getUrl);
                if (!url.EndsWith("?") && !url.EndsWith("&"))
                {
                    url += "&";
                }
                return url + _service.Key + "=" + _service.Value + "&" + _request.Key + "=" + _request.Value + "&" + _requestVersion.Key + "=" + _requestVersion.Value;
            }
        }

        public override string PostUrl
        {
            get { return CleanUrl(_postUrl); }
        }
    }
}
