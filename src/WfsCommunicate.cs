/*
 * Sends WFS requests over HTTP GET or POST and writes each server response to a file, optionally
 * authenticating through a token endpoint. A constructor checks the endpoints, the owner window
 * and the timeouts. Get and Post take the token path when a token URI and both credentials are
 * present, and prompt through the Windows credential dialog first when a token URI is set but a
 * credential is missing. SendWebRequest hands the transfer to
 * CredentialManager.DefaultCredentialManager, then inspects the saved response and turns a WFS
 * ExceptionReport into WfsExceptionReportException. Credentials captured by the prompt stay on the
 * instance and are reused by later calls.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using TeltaTro.MelsaNex.MiLiApiClient.Ogc;
using TeltaTro.MelsaNex.micm;

namespace TeltaTro.MelsaNex.MiWFS
{
    public class WfsCommunicate
    {
        #region Public

        /// <summary>
        /// Uses the single address as both the GET and the POST endpoint; the full constructor runs
        /// every check.
        /// </summary>
        public WfsCommunicate(string uri, IntPtr hwndOwner, int requestTimeout, int readWriteTimeout, string tokenUri, string username, string password) : this(uri, uri, hwndOwner, requestTimeout, readWriteTimeout, tokenUri, username, password)
        {
            _getUri = new Uri(uri);
            _tokenUri = !string.IsNullOrEmpty(tokenUri) ? new Uri(tokenUri) : null;
            _username = username;
            _password = password;
        }

        /// <summary>
        /// Every argument failure leaves as a WfsCommunicateException. WfsUriException passes
        /// through unchanged, a UriFormatException keeps its message, and any other failure (for
        /// example requestTimeout 0) is wrapped with an empty message. Either address may be null
        /// but not both; a request to the missing one then fails in SendWebRequest.
        /// </summary>
        public WfsCommunicate(string getUri, string postUri, IntPtr hwndOwner, int requestTimeout, int readWriteTimeout, string tokenUri, string username, string password)
        {
            try
            {
                // check it
                if ((null == getUri) && (null == postUri))
                {
                    throw new ArgumentException("Arguments getUri and postUri cannot both be null.");
                }
                if (IntPtr.Zero == hwndOwner)
                {
                    throw new ArgumentException("Argument hwndOwner cannot be zero.", "hwndOwner");
                }
                if (requestTimeout < 1)
                {
                    throw new ArgumentException("Argument requestTimeout cannot be zero or negative.", "requestTimeout");
                }
                if (readWriteTimeout < 1)
                {
                    throw new ArgumentException("Argument readWriteTimeout cannot be zero or negative.", "readWriteTimeout");
                }

                _getUri = (null == getUri) ? null : new Uri(getUri);
                ValidateUri(_getUri);
                _postUri = (null == postUri) ? null : new Uri(postUri);
                ValidateUri(_postUri);
                if (null != tokenUri)
                {
                    // Trimming makes an all-blank token URI count as absent, which leaves token
                    // authentication off.
                    tokenUri = tokenUri.Trim();
                }
                _tokenUri = (!string.IsNullOrEmpty(tokenUri) ? new Uri(tokenUri) : null);
                ValidateUri(_tokenUri);
                _username = username;
                _password = password;

                _hwndOwner = hwndOwner;
                _requestTimeout = requestTimeout;
                _readWriteTimeout = readWriteTimeout;
            }
            catch(WfsUriException)
            {
                throw;
            }
            catch(UriFormatException ex)
            {
                throw new WfsCommunicateException(ex.Message, ex);
            }
            catch(Exception ex)
            {
                throw new WfsCommunicateException(ex);
            }
            
        }

        /// <summary>
        /// A null URI is allowed. Otherwise only the http and https schemes pass, and the exception
        /// message is the offending scheme, e.g. ftp.
        /// </summary>
        private static void ValidateUri(Uri uri)
        {
            if (null != uri && ("http" != uri.Scheme && "https" != uri.Scheme))
            {
                throw new WfsUriException(uri.Scheme);
            }
        }

        /// <summary>
        /// Returns the value given to the constructor or the one captured by the last successful
        /// prompt.
        /// </summary>
        public string GetUsername()
        {
            return _username;
        }

        public string GetPassword()
        {
            return _password;
        }

        /// <summary>
        /// Shows the credential dialog for the host, pre-filled with the current username and
        /// password in buffers of up to 100 characters. Only a NO_ERROR result replaces the stored
        /// credentials and clears any token that OgcApiTokenAuthenticationHandler cached for that
        /// host. On cancel the old values stay, so Get or Post sends without a token when they were
        /// empty.
        /// </summary>
        private void GetUserNameAndPassword(Uri hostUri)
        {
            var creduiInfo = new CREDUI_INFO { hwndParent = IntPtr.Zero };
            creduiInfo.cbSize = Marshal.SizeOf(creduiInfo);
            var saveDetails = false;
            // A null _username produces an empty builder.
            var username = new StringBuilder(_username, _maxUserName);
            var password = new StringBuilder(_password, _maxPassword);
            CredUIReturnCodes returnCode = CredUIPromptForCredentials(ref creduiInfo, hostUri.Host, IntPtr.Zero, 0, username, _maxUserName, password, _maxPassword, ref saveDetails, CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.EXPECT_CONFIRMATION | CREDUI_FLAGS.GENERIC_CREDENTIALS);
            CredUIConfirmCredentials(hostUri.Host, true);

            if (returnCode == CredUIReturnCodes.NO_ERROR)
            {
                _username = username.ToString();
                _password = password.ToString();
                OgcApiTokenAuthenticationHandler.ClearCachedCredentials(hostUri);
            }
        }

        /// <summary>
        /// The prompt appears only when a token URI exists and a credential is empty. The condition
        /// is tested again afterwards because the prompt may have been cancelled. For example, with
        /// a token URI, no password and a cancelled dialog, the request goes out without a token
        /// handler.
        /// </summary>
        public void Get(string responseFilename)
        {
            if (_tokenUri != null)
            {
                if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
                {
                    GetUserNameAndPassword(_getUri);
                }
            }

            if (_tokenUri != null && !string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password))
            {
                SendWebRequest(_getUri, null, responseFilename, _tokenUri, _username, _password);
            }
            else
            {
                SendWebRequest(_getUri, null, responseFilename);
            }
        }

        /// <summary>
        /// A null postFilename is rejected before any request. The finally block deletes the
        /// request file unless keepPostFile is set, even when sending throws.
        /// </summary>
        public void Post(string postFilename, string responseFilename, bool keepPostFile)
        {
            if(null == postFilename)
            {
                throw new WfsCommunicateException(new ArgumentNullException("postFilename"));
            }

            try
            {
                if (_tokenUri != null)
                {
                    if (string.IsNullOrEmpty(_username) || string.IsNullOrEmpty(_password))
                    {
                        GetUserNameAndPassword(_postUri);
                    }
                }

                if (_tokenUri != null && !string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password))
                {
                    SendWebRequest(_postUri, postFilename, responseFilename, _tokenUri, _username, _password);
                }
                else
                {
                    SendWebRequest(_postUri, postFilename, responseFilename);
                }
            }
            finally
            {
                if(!keepPostFile && File.Exists(postFilename))
                {
                    File.Delete(postFilename);
                }
            }
        }

        /// <summary>
        /// A null postFilename selects GET; otherwise the file content is posted. After a completed
        /// transfer, the saved response is checked for an ExceptionReport. The
        /// WfsCommunicateException catch, which covers the ExceptionReport subclass, must come
        /// before the generic catch, or the report would be wrapped again. A null uri raises
        /// InvalidOperationException, which ends up wrapped with an empty message.
        /// </summary>
        private void SendWebRequest(Uri uri, string postFilename, string responseFilename, Uri tokenUri, string username, string password)
        {
            try
            {
                if (null == uri)
                {
                    throw new InvalidOperationException();
                }
                if (null == postFilename)
                {
                    if (tokenUri != null && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        // A fresh handler is created for each request from the token URI and the
                        // credentials.
                        IAuthenticationHandler authenticationHandler = new OgcApiTokenAuthenticationHandler(tokenUri.ToString(), username, password);
                        CredentialManager.DefaultCredentialManager.Get(_hwndOwner, uri, authenticationHandler, _requestTimeout, _readWriteTimeout, responseFilename);
                    }
                    else
                    {
                        CredentialManager.DefaultCredentialManager.Get(_hwndOwner, uri, _requestTimeout, _readWriteTimeout, responseFilename);
                    }
                }
                else
                {
                    if (tokenUri != null && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                    {
                        IAuthenticationHandler authenticationHandler = new OgcApiTokenAuthenticationHandler(tokenUri.ToString(), username, password);
                        CredentialManager.DefaultCredentialManager.Post(_hwndOwner, uri, authenticationHandler, _requestTimeout, _readWriteTimeout, postFilename, responseFilename);
                    }
                    else
                    { 
                        CredentialManager.DefaultCredentialManager.Post(_hwndOwner, uri, _requestTimeout, _readWriteTimeout, postFilename, responseFilename);
                    }
                }
                CheckExceptionReport(responseFilename);
            }
            catch (WfsCommunicateException)
            {
                throw;
            }
            catch(WebException webEx)
            {
                // For 400, 500 or 501 responses this can throw WfsExceptionReportException, which
                // leaves the catch block directly; otherwise the WebException is wrapped with its
                // message.
                CheckExceptionReport(webEx);
                throw new WfsCommunicateException(webEx.Message, webEx);
            }
            catch(OperationCanceledException opEx)
            {
                throw new WfsCommunicateException(opEx.Message, opEx);
            }
            catch(Exception ex)
            {
                throw new WfsCommunicateException(ex);
            }
        }

        /// <summary>
        /// Follows the same flow as the token overload, but always sends without an authentication
        /// handler.
        /// </summary>
        private void SendWebRequest(Uri uri, string postFilename, string responseFilename)
        {
            try
            {
                if (null == uri)
                {
                    throw new InvalidOperationException();
                }
                if (null == postFilename)
                {
                    CredentialManager.DefaultCredentialManager.Get(_hwndOwner, uri, _requestTimeout, _readWriteTimeout, responseFilename);
                }
                else
                {
                    CredentialManager.DefaultCredentialManager.Post(_hwndOwner, uri, _requestTimeout, _readWriteTimeout, postFilename, responseFilename);
                }
                CheckExceptionReport(responseFilename);
            }
            catch (WfsCommunicateException)
            {
                throw;
            }
            catch (WebException webEx)
            {
                CheckExceptionReport(webEx);
                throw new WfsCommunicateException(webEx.Message, webEx);
            }
            catch (OperationCanceledException opEx)
            {
                throw new WfsCommunicateException(opEx.Message, opEx);
            }
            catch (Exception ex)
            {
                throw new WfsCommunicateException(ex);
            }
        }

        /// <summary>
        /// Only 400, 500 and 501 responses that arrive as an HttpWebResponse are read. The stream
        /// is parsed as a WFS ExceptionReport and its text thrown as WfsExceptionReportException.
        /// Any parsing failure is swallowed and the method returns normally, leaving the caller to
        /// throw its own wrapped WebException.
        /// </summary>
        public static void CheckExceptionReport(WebException ex)
        {
            // Check if we got an actual response with details from the server.
            var webResponse = ex.Response as HttpWebResponse;

            // Check what HTTP error code we get.
            // If its a 500 server error the response should contain a WFS ExceptionReport.
            if (null != webResponse)
            {
                var statusCode = webResponse.StatusCode;

                // 500 internal server error, 501 not implemented, 400 bad request
                if (statusCode == HttpStatusCode.BadRequest || statusCode == HttpStatusCode.InternalServerError || statusCode == HttpStatusCode.NotImplemented)
                {
                    try
                    {
                        // Read the WFS exception report from the web response.
                        var exceptionReport = new WfsExceptionReport(webResponse.GetResponseStream(), true);
                        throw new WfsExceptionReportException(exceptionReport.ExceptionText);
                    }
                    catch(WfsExceptionReportException)
                    {
                        throw;
                    }
                    catch (Exception) { /* ignore, throw web ex */ }
                }
            }
        }

        /// <summary>
        /// A response file counts as an ExceptionReport only when a WfsExceptionReport can be built
        /// from it. Any exception while building one is taken to mean an ordinary response.
        /// </summary>
        private static void CheckExceptionReport(string fileName)
        {
            // throws exception with message if response is ExceptionReport
            try
            {
                var exceptionReport = new WfsExceptionReport(fileName);
                throw new WfsExceptionReportException(exceptionReport.ExceptionText);
            }
            catch (WfsExceptionReportException)
            {
                throw;
            }
            catch(Exception)
            {
                // ignore
            }
        }
        #endregion

        #region Exceptions

        /// <summary>
        /// The protected message-only constructor serves subclasses that carry a message without an
        /// inner exception.
        /// </summary>
        public class WfsCommunicateException : Exception
        {
            public WfsCommunicateException(string msg, Exception inner) : base(msg, inner)
            {
            }
            public WfsCommunicateException(Exception inner) : base("", inner)
            {
            }

            protected WfsCommunicateException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Its message is the rejected URI scheme.
        /// </summary>
        public class WfsUriException : WfsCommunicateException
        {
            public WfsUriException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Its message is the ExceptionText from the server's report.
        /// </summary>
        public class WfsExceptionReportException : WfsCommunicateException
        {
            public WfsExceptionReportException(string msg) : base(msg)
            {
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Protected, so derived classes can read the endpoints, timeouts and credentials. The
        /// credential fields change when a prompt succeeds.
        /// </summary>
        protected Uri _getUri;
        protected Uri _postUri;
        protected IntPtr _hwndOwner;
        protected int _requestTimeout;
        protected int _readWriteTimeout;
        protected Uri _tokenUri;
        protected string _username;
        protected string _password;
        /// <summary>
        /// Capacity of the credential dialog buffers, also passed as the maximum character counts.
        /// </summary>
        private const int _maxUserName = 100;
        private const int _maxPassword = 100;

        #endregion

        #region Win32 P/Invoke
        [DllImport("credui.dll", CharSet = CharSet.Ansi)]
        protected static extern CredUIReturnCodes CredUIConfirmCredentials(string targetName, [MarshalAs(UnmanagedType.Bool)] bool confirm);

        [DllImport("credui.dll", CharSet = CharSet.Unicode)]
        protected static extern CredUIReturnCodes CredUIPromptForWindowsCredentials(ref CREDUI_INFO credUI,
        uint dwAuthError,
        ref uint pulAuthPackage,
        IntPtr pvInAuthBuffer,
        uint ulInAuthBufferSize,
        out IntPtr ppvOutAuthBuffer,
        [MarshalAs(UnmanagedType.U4)] out uint pulOutAuthBufferSize,
        [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
        CREDUIWIN_FLAGS dwFlags);

        /// <summary>
        /// The ANSI variant used by GetUserNameAndPassword; the two builders receive the entered
        /// username and password.
        /// </summary>
        [DllImport("credui.dll", CharSet = CharSet.Ansi)]
        protected static extern CredUIReturnCodes CredUIPromptForCredentials(ref CREDUI_INFO credUI,
        string pszTargetName,
        IntPtr Reserved,
        uint dwAuthError,
        StringBuilder pszUserName,
        uint ulUserNameMaxChars,
        StringBuilder pszPassword,
        uint ulPasswordMaxChars,
        [MarshalAs(UnmanagedType.Bool)] ref bool pfSave,
        CREDUI_FLAGS dwFlags);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        [Flags]
        protected enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x00001,
            DO_NOT_PERSIST = 0x00002,
            REQUEST_ADMINISTRATOR = 0x00004,
            EXCLUDE_CERTIFICATES = 0x00008,
            REQUIRE_CERTIFICATE = 0x00010,
            SHOW_SAVE_CHECK_BOX = 0x00040,
            ALWAYS_SHOW_UI = 0x00080,
            REQUIRE_SMARTCARD = 0x00100,
            PASSWORD_ONLY_OK = 0x00200,
            VALIDATE_USERNAME = 0x00400,
            COMPLETE_USERNAME = 0x00800,
            PERSIST = 0x01000,
            SERVER_CREDENTIAL = 0x04000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }

        [Flags]
        protected enum CREDUIWIN_FLAGS
        {
            GENERIC = 0x1,
            CHECKBOX = 0x2,
            AUTHPACKAGE_ONLY = 0x10,
            IN_CRED_ONLY = 0x20,
            ENUMERATE_ADMINS = 0x100,
            ENUMERATE_CURRENT_USER = 0x200,
            SECURE_PROMPT = 0x1000,
            PACK_32_WOW = 0x10000000,
        }

        /// <summary>
        /// GetUserNameAndPassword tests only NO_ERROR; any other code leaves the stored credentials
        /// unchanged.
        /// </summary>
        protected enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }
        #endregion
    }
}
