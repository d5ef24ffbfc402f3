/*
 * Serves the module's MVC actions for listing, editing and deleting stored items, and for starting
 * a sign-in. Every item read and write goes through the ItemManager service locator instance and
 * is scoped to the current module id. The POST Edit action does not save the posted fields as
 * given. Instead it creates one item per app named in the stored app list setting, and skips apps
 * that already have an item. AppLogin only builds a redirect into the SSO controller's sso action,
 * which then starts the OAuth authorization request.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Web.Mvc.Framework.ActionFilters;
using DotNetNuke.Web.Mvc.Framework.Controllers;
using telnevo.Modules.oauthclientsso.Components;
using telnevo.Modules.oauthclientsso.Models;
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;


using DotNetNuke.Framework;

namespace telnevo.Modules.oauthclientsso.Controllers
{
    [DnnHandleError]
    public class ItemController : DnnController
    {
        /// <summary>
        /// Static, so the count is shared by every controller instance in the process and resets
        /// only when the application restarts; Delete is the only action here that changes it.
        /// </summary>
        public static int cnt = 0;
        private DotNetNuke.Services.Log.EventLog.EventLogController _ec = new EventLogController();
        private static readonly IEventLogController eventLog = new EventLogController();
      
        [HttpPost]
        [DotNetNuke.Web.Mvc.Framework.ActionFilters.ValidateAntiForgeryToken]
        [DnnModuleAuthorize(AccessLevel = SecurityAccessLevel.Edit)]
        public ActionResult Delete(int itemId)
        {
            cnt = cnt + 1;
            // Logs the running count as an admin alert before the deletion, so the entry is
            // written even if the delete then fails.
            _ec.AddLog("Delete", "cnt=" + cnt, PortalSettings, -1, EventLogController.EventLogType.ADMIN_ALERT);
            // The current module id goes along with the item id to the lookup, and the found item
            // is then deleted.
            ServiceLocator<IItemManager, ItemManager>.Instance.DeleteItem(itemId, ModuleContext.ModuleId);
            
            return RedirectToDefaultRoute();
        }

        public ActionResult Edit(int itemId = -1)
        {
            DotNetNuke.Framework.JavaScriptLibraries.JavaScript.RequestRegistration("DnnPlugins");
            // Builds the dropdown source from every user of the current portal, with the display
            // name as the text and the user id as the value.
            ViewBag.Users = (from user in (from UserInfo user in UserController.GetUsers(PortalSettings.PortalId) select user).ToList() select new SelectListItem() { Text = user.DisplayName, Value = user.UserID.ToString() });
            Item item;
            // The default -1 marks a new item. For example, Edit() with no id gives a blank Item
            // tied to this module, while Edit(5) loads item 5 of this module.
            if (itemId != -1)
            {
                item = ServiceLocator<IItemManager, ItemManager>.Instance.GetItem(itemId, ModuleContext.ModuleId);
            }
            else
            {
                item = new Item();
                item.ModuleId = ModuleContext.ModuleId;
            }

            return View(item);
        }

        [HttpPost]
        [DotNetNuke.Web.Mvc.Framework.ActionFilters.ValidateAntiForgeryToken]
        public ActionResult Edit(Item item)
        {

            // Existing items are read once before the loop and not refreshed, so the existence
            // check only sees items saved before this request.
            IEnumerable<Item> appitems = ServiceLocator<IItemManager, ItemManager>.Instance.GetItems(ModuleContext.ModuleId);
            string appscount = telnevo.Modules.oauthclientsso.Models.Utils.getSettings("appscount");
            // When the appscount setting is exactly "1", no items are created and the action only
            // redirects.
            if (appscount != "1")
            {
                string appslist = telnevo.Modules.oauthclientsso.Models.Utils.getSettings("appslist");
                Dictionary<string, Dictionary<string, string>> dict = null;
                if (!String.IsNullOrEmpty(appslist))
                {
                    // appslist holds JSON whose top-level keys are app names, each mapped to a
                    // string dictionary; an empty or missing setting leaves dict null, and the
                    // loop is skipped.
                    dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(appslist);
                }
                if (dict != null)
                foreach (string key in dict.Keys)
                {
                    _ec.AddLog("in edit", "appname=" + key, PortalSettings, -1, EventLogController.EventLogType.ADMIN_ALERT);
                    Dictionary<string, string> customAppConfigs = telnevo.Modules.oauthclientsso.Models.Configuration.getCurrentAppConfig(key);

                    // The same posted item object is refilled on each pass, so its name and
                    // description come from the app config and key, not from the form.
                    item.CreatedByUserId = base.User.UserID;
                    item.CreatedOnDate = DateTime.UtcNow;
                    item.LastModifiedByUserId = base.User.UserID;
                    item.LastModifiedOnDate = DateTime.UtcNow;
                    item.ItemName = customAppConfigs["displayappname"];
                    item.ItemDescription = key;

                    // Example: an appslist with keys a and b and an existing item whose
                    // description is a creates only one item, for b.
                    bool exists = false;
                    foreach (Item appitem in appitems) {
                        if (appitem.ItemDescription == key) {
                            exists = true;
                        }
                    }
                    if (!exists) {
                        ServiceLocator<IItemManager, ItemManager>.Instance.CreateItem(item);
                    }
                }
            }


            return RedirectToDefaultRoute();
        }

        [ModuleAction(ControlKey = "Edit", TitleKey = "AddItem")]
        public ActionResult Index()
        {
            IEnumerable<Item> items = ServiceLocator<IItemManager, ItemManager>.Instance.GetItems(ModuleContext.ModuleId);
            return View(items);
        }

        [HttpGet]
        public ActionResult AppLogin()
        {
            string redirecturl = Request.QueryString["redirectto"];
            string appname = Request.QueryString["appname"];
            string opt = "oauthredirect";
            // Both query values are URL-encoded before being appended, so an appname of "my app"
            // is passed on as my+app.
            string url = Url.Action("sso", "SSO") + "?option=" + opt + "&appname=" + HttpUtility.UrlEncode(appname) + "&redirectto=" + HttpUtility.UrlEncode(redirecturl);
            return Redirect(url);
        }
    }
}
