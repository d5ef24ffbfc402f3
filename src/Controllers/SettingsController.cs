/*
 * Decides which module settings view an editor sees from flags stored in portal settings, and
 * moves the editor between views by writing those flags. CreateApp and GetPage record a chosen app
 * name and then render a page that loads the module settings URL, so the next GET of Settings
 * reads the new flags and picks a view. The POST Settings action hands the submitted model to
 * Configuration.loadConfig. DeleteConfig blanks every flag this controller reads and removes the
 * module's items.
 */
using System;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Web.Mvc.Framework.ActionFilters;
using DotNetNuke.Web.Mvc.Framework.Controllers;
using System.Web.Mvc;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;
using System.Net.Http;
using System.Dynamic;
using System.Net.Http.Headers;
using telnevo.Modules.oauthclientsso.Models;
using telnevo.Modules.oauthclientsso.Components;

namespace telnevo.Modules.oauthclientsso.Controllers
{
    /// <summary>
    /// Only users with Edit rights on the module reach these actions.
    /// </summary>
    [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
    [DnnHandleError]
    public class SettingsController : DnnController
    {
        private static readonly IEventLogController eventLog = new EventLogController();
        private readonly EventLogController _ec = new EventLogController();

        /// <summary>
        /// The checks run in a fixed order: "creatingapp" comes first, so an app being created is
        /// shown even when other flags are set.
        /// </summary>
        [HttpGet]
        public ActionResult Settings()
        {
            Settings settings = new Settings();
            // The appcount test wants exactly "1", so null, "" and "2" all lead to the Apps view.
            if (Utils.getSettings("creatingapp") == "true")
            {
                settings = Configuration.CreateApp();
                return View("SaveSettings", settings);
            } else if(Utils.getSettings("appcount") != "1")
            {
                return View("Apps");
            }else
            {
                // With one app but no selected name, the raw "appslist" setting is passed to the
                // AppsList view.
                if (!string.IsNullOrEmpty(Utils.getSettings("appname")))
                {
                    settings = Configuration.getConfig(Utils.getSettings("appname"));
                    return View(settings);
                }
                else
                {
                    ViewData["appslist"] = Utils.getSettings("appslist");
                    return View("AppsList");
                }
            }
            
        }

        /// <summary>
        /// Sets "creatingapp" to "true", so the following Settings GET calls
        /// Configuration.CreateApp with the stored default name.
        /// </summary>
        public ActionResult CreateApp()
        {
            string app = Request.QueryString["defappname"];
            Utils.updateSettings("defAppName", app);
            Utils.updateSettings("creatingapp", "true");
            ViewData["viewurl"] = createurl();
            return View("GetPage");
        }
        public ActionResult GetPage()
        {
            
            string app = Request.QueryString["appname"];
            Utils.updateSettings("appname", app);
            ViewData["viewurl"] = createurl();
            return View("GetPage");
        }
        /// <summary>
        /// Builds the module settings URL for the current tab and module, then adds ReturnUrl and
        /// popUp; an application path of "/dnn" adds "?ReturnUrl=/dnn/&amp;popUp=true".
        /// </summary>
        public String createurl()
        {
            var tabId = ActiveModule.TabID;
            var moduleId = ActiveModule.ModuleID;
            string relativeurl  = Request.ApplicationPath;
            return  Globals.NavigateURL(tabId, "", "ctl" , "Module", "ModuleId", $"{moduleId}") +"?ReturnUrl="+relativeurl+"/&popUp=true";
        }

        /// <summary>
        /// ValidateInput(false) lets markup-like characters through in posted fields; the
        /// anti-forgery token is still required.
        /// </summary>
        [HttpPost]
        [ValidateInput(false)]
        [DotNetNuke.Web.Mvc.Framework.ActionFilters.ValidateAntiForgeryToken]
        public ActionResult Settings(Settings settings)
        {
                Configuration.loadConfig(settings);
                return RedirectToDefaultRoute();
        }

        /// <summary>
        /// Settings are set to "" rather than removed, so getSettings then returns "", and the
        /// Settings GET shows the Apps view because "" is not "1".
        /// </summary>
        [HttpPost]
        [DotNetNuke.Web.Mvc.Framework.ActionFilters.ValidateAntiForgeryToken]
        public ActionResult DeleteConfig()
        {
            string appname = Request.QueryString["appname"];
            Utils.updateSettings("appslist", "");
            Utils.updateSettings("creatingapp", "");
            Utils.updateSettings("defAppName", "");
            Utils.updateSettings("appname", "");
            Utils.updateSettings("appcount", "");
            // Every item stored for this module is deleted one at a time.
            var allItems = ServiceLocator<IItemManager, ItemManager>.Instance.GetItems(ModuleContext.ModuleId);
            foreach (var item in allItems)
            {
                ServiceLocator<IItemManager, ItemManager>.Instance.DeleteItem(item.ItemId, ModuleContext.ModuleId);
            }
            return RedirectToDefaultRoute();
        }   
    }
}
