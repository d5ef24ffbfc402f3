using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Web;
using telnevo.Modules.oauthclientsso.Controllers;
using telnevo.Modules.oauthclientsso.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace telnevo.Modules.oauthclientsso.Tests
{
    /// <summary>Plays the web server's part: one request at a time, as the stand-in site runs it.</summary>
    public class Host
    {
        public const string Site = "http://127.0.0.1:8080";

        static Host()
        {
            // What an ASP.NET host sets in its application domain; System.Web reads its configuration from it.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
            SiteApplication.RegisterRoutes(RouteTable.Routes, new[] { typeof(RouteConfig).Assembly });
        }

        /// <summary>Every test starts from a site with no app and no login button.</summary>
        public Host()
        {
            Request("/Settings/DeleteConfig", "", () => Controller(new SettingsController()).DeleteConfig());
        }

        public HttpContext Context { get; private set; }

        public StringWriter Output { get; private set; }

        /// <summary>The portal that the host finds for the requests; with none, the site's one portal.</summary>
        public PortalSettings Portal { get; set; }

        /// <summary>Runs action as the request path?query, with the given cookies.</summary>
        public T Request<T>(string path, string query, Func<T> action, params HttpCookie[] cookies)
        {
            Output = new StringWriter();
            Enter(new HttpContext(new HttpRequest("", Site + path, query), new HttpResponse(Output)));
            foreach (HttpCookie cookie in cookies)
            {
                Context.Request.Cookies.Add(cookie);
            }
            return action();
        }

        /// <summary>
        /// The action as MVC runs it for a request with this method: its selectors and filters
        /// first. With token, the request posts the anti-forgery field and cookie that a form of
        /// the module's pages holds. False when no action answers the method.
        /// </summary>
        public bool Invoke(Controller controller, string action, string method, string query, bool token = false)
        {
            string form = "", cookies = "";
            if (token)
            {
                string field = Request("/", "", () => new HtmlHelper(new ViewContext(), new ViewPage()).AntiForgeryToken().ToHtmlString());
                form = "__RequestVerificationToken=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(field.Split('"')[5]));
                cookies = Context.Response.Cookies[0].Name + "=" + Context.Response.Cookies[0].Value;
            }
            Output = new StringWriter();
            Enter(new HttpContext(new WorkerRequest(action, query, method, form, cookies, Output)));
            return controller.ActionInvoker.InvokeAction(Controller(controller).ControllerContext, action);
        }

        /// <summary>An app saved as the settings form posts it.</summary>
        public static Settings App(string name, string displayName, string provider = "")
        {
            return new Settings { appname = name, displayappname = displayName, apptype = "oauth", clientid = "id", clientsecret = "secret", scope = "email", authorize_endpoint = provider + "/authorize", token_endpoint = provider + "/token", resource_endpoipnt = provider + "/resource" };
        }

        public void Save(params Settings[] apps)
        {
            Request("/Settings/Settings", "", () => apps.Select(app => Controller(new SettingsController()).Settings(app)).ToList());
        }

        /// <summary>SettingsController's CreateApp, GetPage or Settings GET, as the browser opens it.</summary>
        public ViewResult Get(string action, string query = "")
        {
            return Request("/Settings/" + action, query, () =>
            {
                var controller = Controller(new SettingsController());
                return (ViewResult)(action == "CreateApp" ? controller.CreateApp() : action == "GetPage" ? controller.GetPage() : controller.Settings());
            });
        }

        /// <summary>The module's login buttons, as Item/Index shows them.</summary>
        public Item[] Index()
        {
            var view = (ViewResult)Request("/Item/Index", "", () => Controller(new ItemController()).Index());
            return ((IEnumerable<Item>)view.Model).ToArray();
        }

        /// <summary>The controller as the host hands it a request.</summary>
        public T Controller<T>(T controller) where T : Controller
        {
            var request = new RequestContext(new HttpContextWrapper(Context), new RouteData());
            controller.ControllerContext = new ControllerContext(request, controller);
            controller.Url = new UrlHelper(request, RouteTable.Routes);
            return controller;
        }

        /// <summary>The request is the current one, on the test's portal.</summary>
        private void Enter(HttpContext context)
        {
            Context = context;
            Context.Items["PortalSettings"] = Portal;
            HttpContext.Current = Context;
        }

        /// <summary>A request as the web server hands it to ASP.NET, with its method, form and cookies.</summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string method;
            private readonly byte[] form;
            private readonly string cookies;

            public WorkerRequest(string page, string query, string method, string form, string cookies, TextWriter output) : base(page, query, output)
            {
                this.method = method;
                this.form = Encoding.UTF8.GetBytes(form);
                this.cookies = cookies;
            }

            public override string GetHttpVerbName()
            {
                return method;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderContentType ? "application/x-www-form-urlencoded" : index == HeaderContentLength ? form.Length.ToString() : index == HeaderCookie ? cookies : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return form;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }
        }
    }
}
