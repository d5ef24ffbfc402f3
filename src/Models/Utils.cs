/*
 * Static helpers for module state and view options. Settings are stored per portal under a
 * "MO_Oauth_" prefix, keyed only by PortalId, so every instance of the module in one portal shares
 * them. Both helpers rely on PortalSettings.Current, so they need a request that has a portal
 * context. The Populate methods build the fixed option lists for the settings dropdowns.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace telnevo.Modules.oauthclientsso.Models

{
    public class Utils
    {
        /// <summary>
        /// For example, the key "appname" is written as "MO_Oauth_appname" for the current portal.
        /// </summary>
        public static void updateSettings(String key, String value)
        {
            var portalSettings = PortalSettings.Current;
            PortalController.UpdatePortalSetting(portalSettings.PortalId, "MO_Oauth_" + key, value);
        }

        /// <summary>
        /// Returns null when the key was never stored, and the stored value, which may be "",
        /// otherwise; callers treat these two cases differently.
        /// </summary>
        public static String getSettings(String key)
        {
            var portalSettings = PortalSettings.Current;
            var value = Null.NullString;
            if (ServiceLocator<IPortalController, PortalController>.Instance.GetPortalSettings(portalSettings.PortalId).TryGetValue("MO_Oauth_" + key, out value))
            {
                return value;
            }
            return null;
        }

        public static String baseurl()
        {
            var scheme = HttpContext.Current.Request.Url.Scheme;
            var host = HttpContext.Current.Request.Url.Host;
            var port = HttpContext.Current.Request.Url.Port;
            var ApplicationPath = HttpContext.Current.Request.ApplicationPath;
            return string.Format("{0}://{1}:{2}{3}", scheme, host, port, ApplicationPath);
        }

        /// <summary>
        /// Each call returns a new list, so a caller can mark an item Selected without changing the
        /// lists other callers get.
        /// </summary>
        public static List<SelectListItem> PopulateName() 
        {
            return new List<SelectListItem>
            {
                new SelectListItem {Text = "Username", Value = "Username"},
                new SelectListItem {Text = "FirstName", Value = "FirstName"},
                new SelectListItem {Text = "LastName", Value = "LastName"},
                new SelectListItem {Text = "FirstName LastName", Value = "FirstName LastName"},
                new SelectListItem {Text = "LastName FirstName", Value = "LastName FirstName"}
            };
        }
        public static List<SelectListItem> PopulateRoles() 
        {
            return new List<SelectListItem>
            {
                new SelectListItem {Text = "Subscribers", Value = "Subscribers"},
                new SelectListItem {Text = "Registered Users", Value = "Registered Users"},
                new SelectListItem {Text = "Administrators", Value = "Administrators"},
                new SelectListItem {Text = "Translator", Value = "Translator (en-US)"},
                new SelectListItem {Text = "Unverified Users", Value = "Unverified Users"}
            };
        }

        public static List<SelectListItem> PopulateProtocols() 
        {
            return new List<SelectListItem>
            {
                new SelectListItem {Text = "OAuth", Value = "OAuth"},
                new SelectListItem {Text = "Openid", Value = "Openid"}
            };
        }
    }
    
}
