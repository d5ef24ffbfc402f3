// Stand-in of an OAuth 2.0 / OpenID Connect provider (a sign-in service, not rebuilt): one
// client, the authorization code grant, a resource endpoint and HS256-signed id_tokens, all kept
// in memory. Usage: mono OAuthServer.exe CLIENT_ID CLIENT_SECRET [PORT], on 127.0.0.1 (port 8081
// by default).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace OAuthServer
{
    public class Provider
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string issuer;
        private readonly string clientId;
        private readonly string clientSecret;
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> tokens = new Dictionary<string, Grant>();

        public Provider(int port, string clientId, string clientSecret)
        {
            issuer = "http://127.0.0.1:" + port;
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            listener.Prefixes.Add(issuer + "/");
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: mono OAuthServer.exe CLIENT_ID CLIENT_SECRET [PORT]");
                return 2;
            }
            var provider = new Provider(args.Length > 2 ? int.Parse(args[2]) : 8081, args[0], args[1]);
            provider.Start();
            Console.WriteLine("OAuth provider stand-in: {0}/authorize, /token, /resource", provider.issuer);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Send(context.Response, 500, "text/plain", e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string route = request.HttpMethod + " " + request.Url.AbsolutePath;
            NameValueCollection form = request.HasEntityBody ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : new NameValueCollection();
            if (route == "GET /authorize" || route == "POST /authorize")
            {
                NameValueCollection query = route == "GET /authorize" ? request.QueryString : form;
                if (query["client_id"] != clientId)
                {
                    Send(response, 400, "text/html", "<p>Unknown client.</p>");
                }
                else if (route == "GET /authorize")
                {
                    string hidden = string.Concat(new[] { "client_id", "redirect_uri", "scope", "state" }.Select(name =>
                        string.Format("<input type='hidden' name='{0}' value='{1}'/>", name, HttpUtility.HtmlAttributeEncode(query[name]))));
                    Send(response, 200, "text/html", "<form method='post'>" + hidden +
                        "<p>Username <input name='username'/></p><p>Email <input name='email'/></p>" +
                        "<button name='decision' value='allow'>Sign in</button> <button name='decision' value='deny'>Deny</button></form>");
                }
                else if (query["decision"] == "deny")
                {
                    Redirect(response, query, "error=access_denied&error_description=" + Uri.EscapeDataString("The user denied the request."));
                }
                else
                {
                    // No password is asked for: the grant holds whatever username and email the
                    // form sent, and the requested scope is stored unchecked.
                    var grant = new Grant { RedirectUri = query["redirect_uri"], Scope = query["scope"] ?? "", Username = query["username"], Email = query["email"] };
                    string code = NewSecret();
                    lock (codes)
                    {
                        codes[code] = grant;
                    }
                    Redirect(response, query, "code=" + code);
                }
            }
            else if (route == "POST /token")
            {
                Token(request, response, form);
            }
            else if (route == "GET /resource")
            {
                string header = request.Headers["Authorization"] ?? "";
                Grant grant;
                lock (tokens)
                {
                    tokens.TryGetValue(header.StartsWith("Bearer ") ? header.Substring(7) : "", out grant);
                }
                if (grant == null || grant.Expires < DateTime.UtcNow)
                {
                    Error(response, 401, "invalid_token", "The access token is unknown or expired.");
                }
                else
                {
                    Send(response, 200, "application/json", JsonConvert.SerializeObject(Claims(grant)));
                }
            }
            else
            {
                Send(response, 404, "text/plain", "Not found.");
            }
        }

        /// <summary>Exchanges a one-time code; the client's credentials come in the Basic header or the form.</summary>
        private void Token(HttpListenerRequest request, HttpListenerResponse response, NameValueCollection form)
        {
            string id = form["client_id"], secret = form["client_secret"];
            string header = request.Headers["Authorization"] ?? "";
            if (header.StartsWith("Basic "))
            {
                // The id and secret are not URL-decoded after the Base64 step, as OAuth 2.0 asks
                // of this header. They match only when the client sends them unencoded.
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                id = credentials[0];
                secret = credentials.Length > 1 ? credentials[1] : "";
            }
            if (id != clientId || secret != clientSecret)
            {
                Error(response, 401, "invalid_client", "Client authentication failed.");
                return;
            }
            Grant grant;
            lock (codes)
            {
                // A code has no lifetime and is kept until it is used, whereas providers let codes
                // expire within minutes.
                if (codes.TryGetValue(form["code"] ?? "", out grant))
                {
                    codes.Remove(form["code"]);
                }
            }
            if (form["grant_type"] != "authorization_code")
            {
                Error(response, 400, "unsupported_grant_type", "Only authorization_code is supported.");
            }
            else if (grant == null || grant.RedirectUri != form["redirect_uri"])
            {
                Error(response, 400, "invalid_grant", "The code is unknown, used, or was issued for another redirect_uri.");
            }
            else
            {
                string accessToken = NewSecret();
                grant.Expires = DateTime.UtcNow.AddHours(1);
                lock (tokens)
                {
                    tokens[accessToken] = grant;
                }
                var answer = new Dictionary<string, object> { { "access_token", accessToken }, { "token_type", "Bearer" }, { "expires_in", 3600 } };
                if (grant.Scope.Split(' ').Contains("openid"))
                {
                    answer["id_token"] = IdToken(grant);
                }
                Send(response, 200, "application/json", JsonConvert.SerializeObject(answer));
            }
        }

        private Dictionary<string, object> Claims(Grant grant)
        {
            // All four claims are given whatever the scope. OpenID Connect returns email only
            // under the email scope.
            return new Dictionary<string, object> { { "sub", grant.Username }, { "preferred_username", grant.Username }, { "email", grant.Email }, { "name", grant.Username } };
        }

        private string IdToken(Grant grant)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // No nonce is read at /authorize, so an id_token never carries one. OpenID Connect
            // puts the request's nonce into the id_token.
            var claims = new Dictionary<string, object> { { "iss", issuer }, { "aud", clientId }, { "iat", now }, { "exp", now + 3600 } };
            foreach (var claim in Claims(grant))
            {
                claims[claim.Key] = claim.Value;
            }
            string signed = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(claims)));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(clientSecret)))
            {
                return signed + "." + Base64Url(hmac.ComputeHash(Encoding.ASCII.GetBytes(signed)));
            }
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static string NewSecret()
        {
            var bytes = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>Back to the client's redirect_uri with the answer and the state it sent.</summary>
        private static void Redirect(HttpListenerResponse response, NameValueCollection query, string answer)
        {
            string redirectUri = query["redirect_uri"];
            // state is appended on every redirect, empty when the client sent none. OAuth 2.0
            // returns it only when the request had one.
            response.Redirect(redirectUri + (redirectUri.Contains("?") ? "&" : "?") + answer + "&state=" + Uri.EscapeDataString(query["state"] ?? ""));
        }

        private static void Error(HttpListenerResponse response, int status, string error, string description)
        {
            Send(response, status, "application/json", JsonConvert.SerializeObject(new Dictionary<string, string> { { "error", error }, { "error_description", description } }));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType + "; charset=utf-8";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class Grant
        {
            public string RedirectUri;
            public string Scope;
            public string Username;
            public string Email;
            public DateTime Expires;
        }
    }
}
