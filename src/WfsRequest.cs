/*
 * Base for WFS requests: it validates and stores endpoints, timeouts, the owner window handle and
 * credentials, and keeps the REQUEST, SERVICE and VERSION key-value pairs, while subclasses define
 * the final GetUrl and PostUrl. Each read of WfsCommunicate builds a new WfsCommunicate from those
 * URLs and the stored settings. CleanOgcUrl normalises a base URL by removing the standard OGC
 * parameters so that new ones can be appended.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Class to handle the creation and execution of a WFS request to a WFS service.
    /// This class must be sub-classed by WFS capability and request type.
    /// </summary>
    public abstract class WfsRequest : IWfsRequest
    {
        protected const string _versionKey = "VERSION";
        protected const string _requestKey = "REQUEST";
        protected const string _serviceKey = "SERVICE";
        protected const string _serviceValue = "WFS";

        /// <summary>
        /// The REQUEST and VERSION pairs are fixed at construction; SERVICE is always WFS.
        /// </summary>
        protected readonly KeyValuePair<string, Version> _requestVersion;
        protected readonly KeyValuePair<string, string> _service = new KeyValuePair<string, string>(_serviceKey, _serviceValue);
        protected readonly KeyValuePair<string, string> _request;

        protected IntPtr _hwndOwnder;
        protected int _requestTimeout;
        protected int _readWriteTimeout;

        public abstract string GetUrl { get; }
        
        public abstract string PostUrl { get; }

        protected string _getUrl { get; set; }

        protected string _postUrl { get; set; }

        protected string _tokenUrl { get; set; }

        protected string _username { get; set; }

        protected string _password { get; set; }

        /// <summary>
        /// Uses one URL for both GET and POST.
        /// </summary>
        protected WfsRequest(string value, string url, IntPtr hwndOwner, Version version, int requestTimeout, int readWriteTimeout, string tokenUrl, string username, string password) :
            this(value, url, url, hwndOwner, version, requestTimeout, readWriteTimeout, tokenUrl, username, password)
        {
        }

        protected WfsRequest(string value, string getUrl, string postUrl, IntPtr hwndOwner, Version version, int requestTimeout, int readWriteTimeout, string tokenUrl, 
            string username, string password)
        {
            // Only one of the two URLs may be null; a zero handle and timeouts below 1 are
            // rejected before any field is set.
            if (getUrl == null && postUrl == null)
            {
                throw new ArgumentException("Arguments getUrl and postUrl cannot both be null.");
            }
            if (IntPtr.Zero == hwndOwner)
            {
                throw new ArgumentException("Argument hwndOwner cannot be zero.", nameof(hwndOwner));
            }
            if (requestTimeout < 1)
            {
                throw new ArgumentException("Argument requestTimeout cannot be zero or negative.", nameof(requestTimeout));
            }
            if (readWriteTimeout < 1)
            {
                throw new ArgumentException("Argument readWriteTimeout cannot be zero or negative.", nameof(readWriteTimeout));
            }

            _getUrl = getUrl;
            _postUrl = postUrl;
            _hwndOwnder = hwndOwner;
            _requestTimeout = requestTimeout;
            _readWriteTimeout = readWriteTimeout;
            _requestVersion = new KeyValuePair<string, Version>(_versionKey, version);
            _request = new KeyValuePair<string, string>(_requestKey, value);

            // Authentication
            _tokenUrl = tokenUrl;
            _username = username;
            _password = password;

        }

        public WfsCommunicate WfsCommunicate
        {
            // GetUrl and PostUrl are the subclass's overrides, not the raw stored URLs, and a new
            // object is returned on every access.
            get { return new WfsCommunicate(GetUrl, PostUrl, _hwndOwnder, _requestTimeout, _readWriteTimeout, _tokenUrl, _username, _password); }
        }

        /// <summary>
        /// Virtual hook; by default applies the static OGC cleaning.
        /// </summary>
        protected virtual string CleanUrl(string url, IEnumerable<string> additionalParametersToRemove = null)
        {
            return CleanOgcUrl(url, additionalParametersToRemove);
        }
        
        /// <summary>
        /// Removes the service, request and version keywords from the url.
        /// </summary>
        /// <param name="url">The target url to be cleaned.</param>
        /// <param name="additionalParametersToRemove">The names of any additional parameters to remove.</param>
        /// <returns>A url not containing the service, request or version keywords.</returns>
        public static string CleanOgcUrl(string url, IEnumerable<string> additionalParametersToRemove = null)
        {
            try
            {
                // Normalises through Uri, so a relative URL raises UriFormatException, rewrapped
                // below as WfsRequestException; a null URL throws ArgumentNullException, which is
                // not caught.
                url = new Uri(url).AbsoluteUri;
                string query = new Uri(url).Query;
                // Without a query the result is the absolute URL plus a trailing question mark,
                // ready for parameters to be appended.
                if (string.IsNullOrEmpty(query))
                {
                    url = url + "?";
                }
                else
                {
                    // Cuts the query off, keeping scheme, host and path.
                    int nQuery = url.IndexOf(query, StringComparison.Ordinal);
                    if (nQuery >= 0)
                    {
                        url = url.Remove(nQuery);
                    }

                    // Example: a query of ?SERVICE=WFS&map=a parses to two pairs, SERVICE is
                    // removed, and the result ends in ?map=a; if every pair is removed the URL
                    // ends in a bare question mark.
                    NameValueCollection queryPairs = HttpUtility.ParseQueryString(query);
                    queryPairs.Remove(_versionKey);
                    queryPairs.Remove(_serviceKey);
                    queryPairs.Remove(_requestKey);

                    if (additionalParametersToRemove != null)
                    {
                        foreach (string s in additionalParametersToRemove)
                        {
                            queryPairs.Remove(s);
                        }
                    }

                    // The parsed collection's ToString writes the remaining pairs back as
                    // name=value text joined by ampersands.
                    url = url + "?" + queryPairs;
                }
                return url;
            }
            catch (UriFormatException e)
            {
                throw new WfsRequestException(e.Message, e);
            }
        }

        public class WfsRequestException : Exception
        {
            public WfsRequestException(string msg, Exception inner) : base(msg, inner)
            {
            }
        }
    }
}
