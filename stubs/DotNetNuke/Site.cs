// Stand-in of the DNN site (the host's part, not rebuilt): the application class of the site in
// stubs/Site, which registers the module's routes as DNN does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes, BuildManager.GetReferencedAssemblies().Cast<Assembly>());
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
