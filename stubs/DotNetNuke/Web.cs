// Stand-in of the DNN Platform API (the host, not rebuilt): the module on its page, the MVC and
// Web API base classes and the action filters. The site holds one module on one page.
using System;
using System.Web.Http;
using System.Web.Mvc;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.UI.Modules;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        public int TabID { get; set; }

        public int ModuleID { get; set; }
    }
}

namespace DotNetNuke.UI.Modules
{
    public class ModuleInstanceContext
    {
        public int ModuleId { get; set; }
    }
}

namespace DotNetNuke.Web.Mvc.Framework.Controllers
{
    public abstract class DnnController : Controller
    {
        public ModuleInfo ActiveModule { get; } = new ModuleInfo { TabID = 1, ModuleID = 1 };

        public ModuleInstanceContext ModuleContext
        {
            get { return new ModuleInstanceContext { ModuleId = ActiveModule.ModuleID }; }
        }

        public PortalSettings PortalSettings
        {
            get { return PortalSettings.Current; }
        }

        /// <summary>The signed-in user; UserID -1 when nobody is signed in.</summary>
        public new UserInfo User
        {
            get { return UserController.SignedIn(Request, PortalSettings.PortalId); }
        }

        /// <summary>Back to the module's page, the site's home.</summary>
        protected ActionResult RedirectToDefaultRoute()
        {
            return Redirect("~/");
        }
    }
}

namespace DotNetNuke.Web.Mvc.Framework.ActionFilters
{
    /// <summary>A marker: the stand-in site shows a module's errors as they come.</summary>
    public class DnnHandleErrorAttribute : Attribute
    {
    }

    /// <summary>A marker: the stand-in site checks no module permissions.</summary>
    public class DnnModuleAuthorizeAttribute : Attribute
    {
        public SecurityAccessLevel AccessLevel { get; set; }
    }

    /// <summary>A marker: the stand-in site has no module action menu.</summary>
    public class ModuleActionAttribute : Attribute
    {
        public string ControlKey { get; set; }

        public string TitleKey { get; set; }
    }

    /// <summary>Checks the form's anti-forgery token as System.Web.Mvc's attribute does.</summary>
    public class ValidateAntiForgeryTokenAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            new System.Web.Mvc.ValidateAntiForgeryTokenAttribute().OnAuthorization(filterContext);
        }
    }
}

namespace DotNetNuke.Web.Api
{
    public abstract class DnnApiController : ApiController
    {
    }

    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    public interface IMapRoute
    {
        /// <summary>Maps url under DesktopModules/moduleFolderName/API/ for Web API.</summary>
        void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }
}
