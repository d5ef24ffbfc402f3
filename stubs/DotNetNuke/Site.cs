// Stand-in of the DNN site (the host's part, not rebuilt): the application class of the site in
// stubs/Site, which registers the module's routes as DNN does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using DotNetNuke.Web.Api;

namespace DotNetNuke.Web
{
    public class SiteApplication : HttpApplication
    {
        private static readonly PropertyInfo headersSent = typeof(HttpResponse).GetProperty("HeadersSent", BindingFlags.Instance | BindingFlags.NonPublic);

        protected void Application_Start()
        {
            GlobalConfiguration.Configuration.MessageHandlers.Add(new ResponseEnd());
            RegisterRoutes(RouteTable.Routes, BuildManager.GetReferencedAssemblies().Cast<Assembly>());
        }

        /// <summary>
        /// Web API failing to answer after an action sent its own answer (see ResponseEnd) is
        /// not an error of the request.
        /// </summary>
        protected void Application_Error()
        {
            if ((bool)headersSent.GetValue(Response))
            {
                Server.ClearError();
            }
        }

        /// <summary>
        /// The Web API routes of every IServiceRouteMapper in the assemblies, then DNN's module
        /// settings page (/tabid/TAB/ctl/Module/ModuleId/ID) as Settings/Settings, then
        /// {controller}/{action} with the module's page, Item/Index, as the default.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes, IEnumerable<Assembly> assemblies)
        {
            var mapRoute = new MapRoute(routes);
            foreach (Type type in assemblies.SelectMany(Types))
            {
                if (typeof(IServiceRouteMapper).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                {
                    ((IServiceRouteMapper)Activator.CreateInstance(type)).RegisterRoutes(mapRoute);
                }
            }
            routes.MapRoute("ModuleSettings", "tabid/{tabid}/ctl/Module/ModuleId/{moduleid}", new { controller = "Settings", action = "Settings" });
            routes.MapRoute("Default", "{controller}/{action}", new { controller = "Item", action = "Index" });
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        /// <summary>
        /// HttpResponse.End() in a Web API action, as on .NET: it never aborts the thread, and
        /// what the action had written on the ASP.NET response by then (a redirect, or text) is
        /// what the browser gets, with nothing after it. Mono aborts the thread only when the
        /// action happens to run inside BeginProcessRequest, and sends nothing at End().
        /// </summary>
        private class ResponseEnd : DelegatingHandler
        {
            private static readonly MethodInfo endTimeoutPossible = typeof(HttpContext).GetMethod("EndTimeoutPossible", BindingFlags.Instance | BindingFlags.NonPublic);

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                endTimeoutPossible.Invoke(HttpContext.Current, null);
                HttpContext.Current.Response.BufferOutput = false;
                return base.SendAsync(request, cancellationToken);
            }
        }

        private class MapRoute : IMapRoute
        {
            private readonly RouteCollection routes;

            public MapRoute(RouteCollection routes)
            {
                this.routes = routes;
            }

            public void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
            {
                routes.MapHttpRoute(moduleFolderName + "-" + routeName, "DesktopModules/" + moduleFolderName + "/API/" + url);
            }
        }
    }
}
