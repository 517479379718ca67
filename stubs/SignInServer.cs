// Stand-in for a sign-in (token) service in front of a WFS, so that MiWFS's token sign-in can be tried here.
// It is not a real identity server: one user, tokens held in memory until it stops.
//
//     dotnet run stubs/SignInServer.cs -- <port> <user> <password> <WFS URL>
//
// It listens on 127.0.0.1 only. POST /token with the form grant_type=password, username and password answers
// a new random token as JSON access_token; a wrong pair gets 401. Every other request must carry a token it
// issued as "Authorization: Bearer <token>" (else 401) and is forwarded, with its method, its query string
// (joined to the WFS URL's own) and its body, to the WFS URL; the answer is relayed with its status,
// content type and body.
#:property Nullable=disable
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;

int port = int.Parse(args[0]);
string user = args[1];
string password = args[2];
var wfsUri = new Uri(args[3]);
var tokens = new ConcurrentDictionary<string, bool>();
var client = new HttpClient();

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Sign-in stand-in on http://127.0.0.1:{port}/ (token URL http://127.0.0.1:{port}/token), forwarding to {wfsUri}");

while (true)
{
    var context = await listener.GetContextAsync();
    var request = context.Request;
    try
    {
        if ("POST" == request.HttpMethod && "/token" == request.Url.AbsolutePath)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            if ("password" == form["grant_type"] && user == form["username"] && password == form["password"])
            {
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                tokens[token] = true;
                Answer(context, 200, "application/json", Encoding.UTF8.GetBytes("{\"access_token\":\"" + token + "\",\"token_type\":\"Bearer\"}"));
            }
            else
            {
                Answer(context, 401, "text/plain", Encoding.UTF8.GetBytes("Wrong user name or password."));
            }
        }
        else if (!tokens.ContainsKey((request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
        {
            Answer(context, 401, "text/plain", Encoding.UTF8.GetBytes("Sign in first."));
        }
        else
        {
            string query = string.Join("&", new[] { wfsUri.Query, request.Url.Query }.Select(q => q.Trim('?', '&')).Where(q => q.Length > 0));
            var forward = new HttpRequestMessage(new HttpMethod(request.HttpMethod), new UriBuilder(wfsUri) { Query = query }.Uri);
            if (request.HasEntityBody)
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                forward.Content = new ByteArrayContent(body.ToArray());
                forward.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType ?? "text/xml");
            }
            using var answer = await client.SendAsync(forward);
            Answer(context, (int)answer.StatusCode, answer.Content.Headers.ContentType?.ToString() ?? "text/xml", await answer.Content.ReadAsByteArrayAsync());
        }
    }
    catch (Exception ex)
    {
        Answer(context, 502, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
    }
}

static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
{
    context.Response.StatusCode = status;
    context.Response.ContentType = contentType;
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
