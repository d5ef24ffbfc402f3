/*
 * Registers one DNN Web API route: folder "Redirect", route name "default", pattern
 * {controller}/{action}, with controllers looked up only in the Models namespace.
 */
using System.Web;
using DotNetNuke.Web.Api;

namespace telnevo.Modules.oauthclientsso.Models

{
    public class RouteConfig : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            mapRouteManager.MapHttpRoute("Redirect", "default", "{controller}/{action}", new[] {"telnevo.Modules.oauthclientsso.Models"});
        }
    }
}
