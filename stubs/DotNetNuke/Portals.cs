// Stand-in of the DNN Platform API (the host, not rebuilt): the site's one portal, its settings
// (kept in memory for the life of the process), page URLs and the event log.
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Portals
{
    /// <summary>A new PortalSettings is the site's one portal.</summary>
    public class PortalSettings
    {
        public int PortalId { get; set; } = 0;

        public string PortalName { get; set; } = "My Website";

        /// <summary>
        /// The request's portal: the one the host put in HttpContext.Items["PortalSettings"];
        /// with none, the site's one portal.
        /// </summary>
        public static PortalSettings Current
        {
            get { return (HttpContext.Current == null ? null : HttpContext.Current.Items["PortalSettings"] as PortalSettings) ?? new PortalSettings(); }
        }
    }

    public interface IPortalController
    {
        Dictionary<string, string> GetPortalSettings(int portalId);
    }

    public class PortalController : ServiceLocator<IPortalController, PortalController>, IPortalController
    {
        private static readonly Dictionary<int, Dictionary<string, string>> settings = new Dictionary<int, Dictionary<string, string>>();

        /// <summary>A copy of the portal's settings as they are now.</summary>
        public Dictionary<string, string> GetPortalSettings(int portalId)
        {
            lock (settings)
            {
                return new Dictionary<string, string>(Of(portalId));
            }
        }

        public static void UpdatePortalSetting(int portalID, string settingName, string settingValue)
        {
            lock (settings)
            {
                Of(portalID)[settingName] = settingValue;
            }
        }

        protected override Func<IPortalController> GetFactory()
        {
            return () => new PortalController();
        }

        private static Dictionary<string, string> Of(int portalId)
        {
            Dictionary<string, string> portal;
            if (!settings.TryGetValue(portalId, out portal))
            {
                portal = settings[portalId] = new Dictionary<string, string>();
            }
            return portal;
        }
    }
}

namespace DotNetNuke.Common
{
    public static class Globals
    {
        /// <summary>
        /// The site-relative URL of a page: /tabid/TAB[/ctl/KEY] followed by the parameters as
        /// path segments. The stand-in site routes the module settings page
        /// (/tabid/TAB/ctl/Module/ModuleId/ID) to Settings/Settings.
        /// </summary>
        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            string url = "/tabid/" + tabID;
            if (!string.IsNullOrEmpty(controlKey))
            {
                url += "/ctl/" + controlKey;
            }
            foreach (string parameter in additionalParameters)
            {
                url += "/" + Uri.EscapeDataString(parameter);
            }
            return url;
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        public static string NullString
        {
            get { return ""; }
        }
    }
}

namespace DotNetNuke.Services.Log.EventLog
{
    public interface IEventLogController
    {
    }

    /// <summary>Writes each entry as one line to standard error.</summary>
    public class EventLogController : IEventLogController
    {
        public enum EventLogType
        {
            ADMIN_ALERT
        }

        public void AddLog(string name, string value, PortalSettings portalSettings, int userID, EventLogType logType)
        {
            Console.Error.WriteLine("{0:u} {1} portal={2} user={3} {4}: {5}", DateTime.UtcNow, logType, portalSettings.PortalId, userID, name, value);
        }
    }
}
