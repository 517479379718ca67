using System.Net;

namespace TeltaTro.MelsaNex.MiLiApiClient.Ogc
{
    /// <summary>
    /// Authorizes web requests to an OGC service.
    /// </summary>
    public interface IAuthenticationHandler
    {
        /// <summary>
        /// Adds the authorization to a request before it is sent.
        /// </summary>
        void AuthorizeRequest(HttpWebRequest request);
    }
}
