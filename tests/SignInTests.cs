/*
 * Runs sign-ins end to end against a local OAuth provider started once on a free loopback port.
 * AppLogin yields the SSO URL, and sso sets the state, redirect and testconfig cookies and
 * redirects to the provider. The test posts the provider's consent form over HTTP and replays the
 * Location it answers into ResponseController as the callback. Configure stores an app and then
 * saves its attribute mapping and role from the settings page. SignIn keeps the authorize query
 * and redirect cookie in fields for the assertions that follow it.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Hosting;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using Newtonsoft.Json;
using OAuthServer;
using telnevo.Modules.oauthclientsso.Controllers;
using telnevo.Modules.oauthclientsso.Models;
using Xunit;

namespace telnevo.Modules.oauthclientsso.Tests
{
    /// <summary>Sign-in through the provider stand-in, from the login button to the callback.</summary>
    public class SignInTests : Host
    {
        /// <summary>
        /// Static, so the provider is started once for the class, when the type is first
        /// initialized.
        /// </summary>
        private static readonly string provider = StartProvider();
        private NameValueCollection authorize;
        private HttpCookie redirectUri;

        private static string StartProvider()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // provider can bind that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            new Provider(port, "id", "secret").Start();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>The stored app, then the attribute mapping saved on its settings page.</summary>
        private void Configure(Settings app, string usernameAttribute)
        {
            Save(app);
            // GetPage selects the stored app by its lower-cased name, so the Settings GET that
            // follows returns its values to edit.
            Get("GetPage", "appname=" + app.appname.ToLower());
            var stored = (Settings)Get("Settings").Model;
            stored.username = usernameAttribute;
            stored.email = "email";
            stored.selectedrole = "Registered Users";
            Save(stored);
        }

        /// <summary>
        /// The visitor clicks the app's login button, answers the provider, and comes back to the
        /// callback; or, when not sameBrowser, another browser is sent to that callback.
        /// </summary>
        private string SignIn(string appname, string username, string decision = "allow", string option = "oauthredirect", bool sameBrowser = true)
        {
            // With testconfig the SSO URL is built directly; otherwise it comes from AppLogin's
            // redirect, which carries the return address as an escaped absolute URL.
            string sso = option == "testconfig" ? "/SSO/sso?option=testconfig&appname=" + appname
                : ((RedirectResult)Request("/Item/AppLogin", "appname=" + appname + "&redirectto=" + Uri.EscapeDataString(Site + "/"), () => Controller(new ItemController()).AppLogin())).Url;
            // The URL is split at '?' into path and query, so it must contain a '?', and anything
            // after a second '?' is dropped.
            Request(sso.Split('?')[0], sso.Split('?')[1], () => { Controller(new SSOController()).sso(); return 0; });
            redirectUri = Context.Response.Cookies["redirect_uri"];
            HttpCookie testconfig = Context.Response.Cookies["testconfig"];
            HttpCookie state = Context.Response.Cookies["oauth_state"];
            Assert.StartsWith(provider + "/authorize?", Context.Response.RedirectLocation);
            authorize = HttpUtility.ParseQueryString(new Uri(Context.Response.RedirectLocation).Query);

            // The username is escaped but the email's local part is not; '%40' is the escaped '@'.
            var form = new StringBuilder("decision=" + decision + "&username=" + Uri.EscapeDataString(username) + "&email=" + username + "%40example.test");
            foreach (string name in new[] { "client_id", "redirect_uri", "scope", "state" })
            {
                form.Append("&" + name + "=" + Uri.EscapeDataString(authorize[name]));
            }
            var request = (HttpWebRequest)WebRequest.Create(provider + "/authorize");
            request.Method = "POST";
            // Redirects are not followed, so the provider's Location header, the callback URL, can
            // be read.
            request.AllowAutoRedirect = false;
            request.ContentType = "application/x-www-form-urlencoded";
            using (var body = new StreamWriter(request.GetRequestStream()))
            {
                body.Write(form);
            }
            string callback;
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                callback = response.Headers["Location"];
            }
            // Without sameBrowser no cookies reach the callback, as when the callback is opened in
            // another browser.
            return Callback(new Uri(callback).Query.TrimStart('?'), sameBrowser ? new[] { redirectUri, testconfig, state } : new HttpCookie[0]);
        }

        /// <summary>ResponseController as the site's Web API runs it: the answer, after what the module wrote itself.</summary>
        private string Callback(string query, params HttpCookie[] cookies)
        {
            return Request("/DesktopModules/Redirect/API/Response/Index", query, () =>
            {
                // Text the module writes to the response itself lands in Output, and the Web API
                // answer is appended after it.
                Context.Response.BufferOutput = false;
                var controller = new ResponseController { Request = new HttpRequestMessage(HttpMethod.Get, Site + "/DesktopModules/Redirect/API/Response/Index?" + query) };
                controller.Request.Properties[HttpPropertyKeys.HttpConfigurationKey] = new HttpConfiguration();
                string answer = controller.Index().Content.ReadAsStringAsync().Result;
                // The Web API content is a JSON-encoded string, so it is decoded before it is
                // appended.
                return Output + JsonConvert.DeserializeObject<string>(answer);
            }, cookies);
        }

        private static UserInfo User(string username)
        {
            // Portal 0 is the default portal; the second portal's users are looked up with id 1.
            return UserController.GetUserByName(0, username);
        }

        [Fact]
        public void OAuthAppCreatesThenUpdatesTheUserWithTheMappedRole()
        {
            Configure(App("MyApp", "My App", provider), "preferred_username");

            SignIn("myapp", "frank");
            Assert.Equal(Site + "/", Context.Response.RedirectLocation);
            // The state is split at '_', and its second part base64-decodes to the app name.
            Assert.Equal(new[] { "id", Site + "/DesktopModules/Redirect/API/Response/Index", "myapp" },
                new[] { authorize["client_id"], authorize["redirect_uri"], Encoding.UTF8.GetString(Convert.FromBase64String(authorize["state"].Split('_')[1])) });
            Assert.Equal(Site + "/", redirectUri.Value);
            UserInfo frank = User("frank");
            Assert.Equal("frank@example.test", frank.Email);
            Assert.True(frank.IsInRole("Registered Users"));
            Assert.Equal("frank", Context.Response.Cookies[".DOTNETNUKE"].Value);

            // The stored email is changed, so the next sign-in must update the existing user: the
            // user count and id stay the same and the provider's email returns.
            UserController.UpdateUser(0, new UserInfo { UserID = frank.UserID, Username = "frank", Email = "old@example.test" });
            int users = UserController.GetUsers(0).Count;
            SignIn("myapp", "frank");
            Assert.Equal(new object[] { users, frank.UserID, "frank@example.test" }, new object[] { UserController.GetUsers(0).Count, User("frank").UserID, User("frank").Email });

            var root = new UserInfo { Username = "root", Email = "root@example.test" };
            UserController.CreateUser(ref root);
            var roles = new RoleController();
            roles.AddUserRole(0, root.UserID, roles.GetRoleByName(0, "Administrators").RoleID, DateTime.MinValue, DateTime.MaxValue);
            // An administrator who signs in keeps Administrators and is not given the mapped
            // Registered Users role.
            SignIn("myapp", "root");
            Assert.True(User("root").IsInRole("Administrators"));
            Assert.False(User("root").IsInRole("Registered Users"));
        }

        [Fact]
        public void StateReachesTheProviderIntactAndOnlyTheBrowserThatSentItIsSignedIn()
        {
            Configure(App("MyApp", "My App", provider), "preferred_username");

            // The random state holds '+' or '/' in about one redirect of three.
            for (int redirect = 0; redirect < 16; redirect++)
            {
                // The redirect query is decoded before the comparison, so the state must survive
                // URL escaping; sixteen calls make a state with '+' or '/' likely.
                Request("/SSO/sso", "option=oauthredirect&appname=myapp&redirectto=%2F", () => { Controller(new SSOController()).sso(); return 0; });
                Assert.Equal(Context.Response.Cookies["oauth_state"].Value, HttpUtility.ParseQueryString(new Uri(Context.Response.RedirectLocation).Query)["state"]);
            }

            // A callback without the state cookie is refused with this message, and no user is
            // created.
            Assert.Equal("Invalid state received.", SignIn("myapp", "mallory", sameBrowser: false));
            Assert.Null(User("mallory"));
        }

        [Fact]
        public void SecondPortalKeepsItsOwnAppsAndUsers()
        {
            // This portal is placed in each request's items, so the app and the user are stored
            // for portal 1.
            Portal = new PortalSettings { PortalId = 1, PortalName = "Second Website" };
            Configure(App("MyApp", "My App", provider), "preferred_username");
            SignIn("myapp", "judy");
            Assert.Equal(Site + "/", Context.Response.RedirectLocation);
            Assert.NotNull(UserController.GetUserByName(1, "judy"));
            Assert.Null(User("judy"));

            // Back on the default portal, the app saved for portal 1 is not listed.
            Portal = null;
            Assert.Equal("Apps", Get("Settings").ViewName);
        }

        [Fact]
        public void AttributeIsFoundAfterANestedObject()
        {
            // The username comes after a nested object and the id sits two levels deep, so the
            // search must go past and into nested dictionaries.
            dynamic owner = new JavaScriptSerializer().Deserialize<dynamic>("{\"address\":{\"country\":\"NL\"},\"preferred_username\":\"ken\",\"org\":{\"unit\":{\"id\":\"7\"}}}");
            Assert.Equal("ken", new OauthHandler().getNestedAttribute("preferred_username", owner));
            Assert.Equal("7", new OauthHandler().getNestedAttribute("id", owner));
        }

        [Fact]
        public void OpenIdConnectAppFromTheCatalogueTakesTheAttributesFromTheIdToken()
        {
            // The catalogue entry is opened as the CreateApp page does, then pointed at the local
            // provider with no resource endpoint, so the attributes must come from the id token.
            Get("CreateApp", "defappname=keycloak");
            var app = (Settings)Get("Settings").Model;
            app.appname = "Oidc";
            app.displayappname = "OpenID";
            app.clientid = "id";
            app.clientsecret = "secret";
            app.scope = "openid";
            app.authorize_endpoint = provider + "/authorize";
            app.token_endpoint = provider + "/token";
            app.resource_endpoipnt = null;
            Configure(app, "preferred_username");

            // The id_token's base64url payload holds '-' or '_' for this name.
            SignIn("oidc", "erin~??");
            Assert.Equal("openidconnect", Configuration.getCurrentAppConfig("oidc")["apptype"]);
            Assert.Equal("erin~??@example.test", User("erin~??").Email);
            Assert.Equal(Site + "/", Context.Response.RedirectLocation);
        }

        [Fact]
        public void TestConfigurationAnswersTheAttributesAndCreatesNoUser()
        {
            Configure(App("MyApp", "My App", provider), "preferred_username");

            // testconfig answers the received attributes instead of signing in.
            string table = SignIn("myapp", "grace", option: "testconfig");

            // Each received attribute is a table row of name and value, in the order received.
            Assert.Contains("<tr><td>preferred_username</td><td>grace</td></tr><tr><td>email</td><td>grace@example.test</td></tr>", table);
            Assert.Null(User("grace"));
        }

        [Fact]
        public void CallbackErrorsAnswerWithTheirMessage()
        {
            Configure(App("MyApp", "My App", provider), "preferred_username");
            Assert.Equal("The user denied the request.", SignIn("myapp", "heidi", "deny"));

            Save(App("Bad", "Bad Secret", provider), App("NoName", "No Username", provider));
            // The secret is changed after saving, so the provider rejects the token request, and
            // its error text begins the answer.
            Configuration.saveConfig("bad", "clientsecret", "wrong");
            Assert.StartsWith("Error: Client authentication failed.", SignIn("bad", "heidi"));
            // This app was saved without a username mapping, so the callback refuses it.
            Assert.StartsWith("Username attribute not received.", SignIn("noname", "heidi"));
            Assert.Null(User("heidi"));
        }
    }
}
