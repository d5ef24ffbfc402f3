/*
 * Stores every configured sign-in app in one site setting, appslist, as JSON that maps an app name
 * to a flat dictionary of string fields, and converts between that form and the Settings object.
 * Each read deserializes the whole setting afresh, and each write serializes the whole list back
 * through Utils.updateSettings, so every change is a read-modify-write of the full list.
 * loadConfig creates or overwrites an entry, getConfig and getCurrentAppConfig read one back,
 * saveConfig changes a single field, and CreateApp seeds new Settings from the Apps catalogue.
 * Dictionary keys and Settings members are paired by hand, e.g. resource_endpoint with
 * resource_endpoipnt and email_attr with email.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Log.EventLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;

namespace telnevo.Modules.oauthclientsso.Models
{
    public class Configuration
    {
        /// <summary>
        /// Returns the stored field dictionary for appname, or null when no entry has that exact
        /// key. The default dictionary comparer is case-sensitive, and loadConfig stores names
        /// trimmed and lowercased, so pass the name in that form. It expects appslist to already
        /// hold a saved list, because it does not check for an empty setting the way getConfig
        /// does.
        /// </summary>
        public static Dictionary<string, string> getCurrentAppConfig(String appname)
        {
            Dictionary<string, Dictionary<string, String>> appslist = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(Utils.getSettings("appslist"));

            if (appslist.ContainsKey(appname))
            {
                return appslist[appname];
            }
            return null;
        }


        /// <summary>
        /// Builds the Settings shown for editing. If appslist holds an entry for appname, its
        /// stored fields are copied across; otherwise a default Settings is returned. Both paths
        /// fill the displayname, roles and protocols option lists from Utils and set disabled when
        /// appcount is "1".
        /// </summary>
        public static Settings getConfig(String appname)
        {
            String value  = Utils.getSettings("appslist");            
            Settings settings = new Settings();

            // An empty or missing list skips straight to the defaults below.
            if (!String.IsNullOrEmpty(value)){
                Dictionary<string, Dictionary<string, String>> appslist = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(value);
                Dictionary<string, String> appsettings = null;
                if (!String.IsNullOrEmpty(appname))
                {
                    if (appslist.ContainsKey(appname))
                    {
                        // Each indexer throws KeyNotFoundException if a field is absent. All three
                        // of loadConfig's write paths store all fourteen keys read here, so
                        // entries saved through it always have them.
                        appsettings = appslist[appname];

                        settings.appname = appname;
                        settings.displayappname = appsettings["displayappname"];
                        settings.apptype = appsettings["apptype"];
                        settings.displayname = Utils.PopulateName();
                        settings.roles = Utils.PopulateRoles();
						settings.protocols = Utils.PopulateProtocols();
                        settings.redirecturl = appsettings["redirecturl"];
                        settings.clientid = appsettings["clientid"];
                        settings.clientsecret = appsettings["clientsecret"];
                        settings.scope = appsettings["scope"];
                        settings.authorize_endpoint = appsettings["authorize_endpoint"];
                        settings.token_endpoint = appsettings["token_endpoint"];
                        settings.resource_endpoipnt = appsettings["resource_endpoint"];
                        settings.email = appsettings["email_attr"];
                        settings.username = appsettings["username_attr"];
                        settings.selecteddisplayname = appsettings["displayname_attr"];
                        settings.selectedrole = appsettings["selectedrole"];
						settings.selectedprotocol = appsettings["selectedprotocol"];
                        // Clears the appname site setting as a side effect of a successful load.
                        // The default path below leaves that setting unchanged.
                        Utils.updateSettings("appname", "");
                        // appcount is compared as a string; loadConfig writes "1" when it creates
                        // the first list.
                        if (Utils.getSettings("appcount") == "1")
                        {
                            settings.disabled = true;
                        }
                        return settings;
                    }
                }
            }



            settings.appname = "";
            settings.displayappname = "";
            // Capital-O Oauth here, whereas catalogue entries use lowercase oauth.
            settings.apptype = "Oauth";
             settings.displayname = Utils.PopulateName();
            settings.roles = Utils.PopulateRoles();
			settings.protocols = Utils.PopulateProtocols();
            // The same base URL plus fixed path is rebuilt in loadConfig and CreateApp, so a
            // change to the redirect route has to be made in all three places.
            settings.redirecturl = Utils.baseurl() + "/DesktopModules/Redirect/API/Response/Index";
            settings.clientid = "";
            settings.clientsecret = "";
            settings.scope = "";
            settings.authorize_endpoint = "";
            settings.token_endpoint = "";
            settings.resource_endpoipnt = "";
            settings.email = "";
            settings.username = "";
            settings.selecteddisplayname = "Username";
            settings.selectedrole = "Subscribers";
			// Spelled OAuth here; loadConfig stores Oauth and CreateApp sets oauth, so
			// selectedprotocol holds whichever spelling the last writing path used.
			settings.selectedprotocol = "OAuth";
            if (Utils.getSettings("appcount") == "1")
            {
                settings.disabled = true;
            }

            return settings;
        }

        /// <summary>
        /// Sets or adds one key in an existing app entry and writes the whole list back. It does
        /// nothing when the list is empty, when appname is empty or when no entry has that name, so
        /// it never creates an app. The value must be a string or null at run time, because it goes
        /// through a dynamic conversion into a string slot.
        /// </summary>
        public static void saveConfig(String appname, string key, object value)
        {
            Dictionary<string, String> dd = null;
            Dictionary<string, Dictionary<string, String>> appslist = null;
            String setting = Utils.getSettings("appslist");
            if (!String.IsNullOrEmpty(setting))
            {
                appslist = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, String>>>(setting);
                if (!String.IsNullOrEmpty(appname))
                {
                    if (appslist.ContainsKey(appname))
                    {
                        dd = appslist[appname];

                        if (dd.ContainsKey(key))
                        {
                            dd[key] = (dynamic)value;
                        }
                        else
                        {
                            dd.Add(key, (dynamic)value);
                        }
                        appslist[appname] = dd;
                        Utils.updateSettings("appslist", JsonConvert.SerializeObject(appslist));
                    }
                }
            }
        }

        /// <summary>
        /// Writes a Settings object into appslist under its trimmed, lowercased name, e.g. " Okta "
        /// becomes "okta". There are three paths: overwrite an existing entry, add a new entry to
        /// an existing list, or create the list with its first entry. settings.appname must not be
        /// null, because Trim is called on it.
        /// </summary>
        public static void loadConfig(Settings settings)
        {
            Dictionary<string, String> dd = null;
            String appname = settings.appname.Trim(' ').ToLower();
            Dictionary<string, Dictionary<string, String>> appslist = null;            
             String setting = Utils.getSettings("appslist");
            if (!String.IsNullOrEmpty(setting))
            {
                try
                {
                    appslist = JsonConvert.DeserializeObject<Dictionary<string,Dictionary<string,string>>>(setting);
                    // Updating in place keeps any extra keys that saveConfig added to the entry,
                    // because only the named keys are reassigned.
                    if (!String.IsNullOrEmpty(appname) && appslist.ContainsKey(appname))
                    {
                        dd = appslist[appname];
                            // The redirect URL is recomputed on every save rather than kept from
                            // the form.
                            dd["redirecturl"] = Utils.baseurl() + "/DesktopModules/Redirect/API/Response/Index";
                            dd["displayappname"] = settings.displayappname;
                            dd["apptype"] = settings.apptype;
                            // Null becomes an empty string and surrounding spaces are removed.
                            // scope, apptype and the selection fields are stored as given, without
                            // trimming.
                            dd["clientid"] = (settings.clientid ?? "").Trim(' ');
                            dd["clientsecret"] = (settings.clientsecret ?? "").Trim(' ');
                            dd["scope"] = settings.scope;
                            dd["authorize_endpoint"] = (settings.authorize_endpoint ?? "").Trim(' ');
                            dd["token_endpoint"] = (settings.token_endpoint ?? "").Trim(' ');
                            dd["resource_endpoint"] = (settings.resource_endpoipnt ?? "").Trim(' ');
                            dd["email_attr"] = (settings.email ?? "").Trim(' ');
                            dd["username_attr"] = (settings.username ?? "").Trim(' ');
                            dd["displayname_attr"] = settings.selecteddisplayname;
                            dd["selectedrole"] = settings.selectedrole;
							dd["selectedprotocol"] = settings.selectedprotocol;
                        appslist[appname] = dd;
                    }
                    else
                    {
							// A new entry gets default attribute mappings ("", "", "Username",
							// "Subscribers", "Oauth") instead of the values in settings. An empty
							// appname also reaches this branch and is stored under the empty key;
							// if that key already exists, Add throws and the exception propagates.
							try{
							dd = new Dictionary<string, string>();
                            dd.Add("redirecturl", Utils.baseurl() + "/DesktopModules/Redirect/API/Response/Index");
                            dd.Add("displayappname", (settings.displayappname ?? "").Trim(' '));
                            dd.Add("apptype", settings.apptype);							
                            dd.Add("clientid", (settings.clientid ?? "").Trim(' '));
                            dd.Add("clientsecret", (settings.clientsecret ?? "").Trim(' '));
                            dd.Add("scope", settings.scope);
                            dd.Add("authorize_endpoint", (settings.authorize_endpoint ?? "").Trim(' '));
                            dd.Add("token_endpoint", (settings.token_endpoint ?? "").Trim(' '));
                            dd.Add("resource_endpoint", (settings.resource_endpoipnt ?? "").Trim(' '));
                            dd.Add("email_attr", "");
                            dd.Add("username_attr", "");
                            dd.Add("displayname_attr", "Username");
                            dd.Add("selectedrole", "Subscribers");
							dd.Add("selectedprotocol", "Oauth");
							appslist.Add(appname, dd);
							}catch(Exception e){
								throw;
							}
					}
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            else
            {
                try
                {
                    // First app ever saved. An exception in this block is caught and dropped, and
                    // the save below still runs with whatever appslist holds.
                    dd = new Dictionary<string, string>();
                    appslist = new Dictionary<string, Dictionary<string, String>>();
                    dd.Add("redirecturl",Utils.baseurl() + "/DesktopModules/Redirect/API/Response/Index");
                    dd.Add("displayappname", settings.displayappname);
                    dd.Add("clientid", settings.clientid);
                    dd.Add("clientsecret", settings.clientsecret);
                    dd.Add("scope", settings.scope);
                    dd.Add("authorize_endpoint", settings.authorize_endpoint);
                    dd.Add("token_endpoint", settings.token_endpoint);
                    dd.Add("resource_endpoint", settings.resource_endpoipnt);
                    dd.Add("email_attr", "");
                    dd.Add("apptype", settings.apptype);
                    dd.Add("username_attr", "");
                    dd.Add("displayname_attr", "Username");
                        dd.Add("selectedrole", "Subscribers");
						dd.Add("selectedprotocol", "Oauth");
                    appslist.Add(appname, dd);
                    // appcount is set only here, so adding later apps through the other branches
                    // leaves it at "1".
                    Utils.updateSettings("appcount", "1");
                }
                catch (Exception ex)
                {
                   
                }
            }

            try
            {
                // Serializes and stores the full list. A failure here is caught and ignored, so
                // the caller receives no error.
                Utils.updateSettings("appslist", JsonConvert.SerializeObject(appslist));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Seeds a Settings object from the catalogue entry whose key equals the defAppName
        /// setting. If no key matches, appdetails stays null and the first indexer throws
        /// NullReferenceException. For example, defAppName "gapps" yields scope "email profile" and
        /// apptype "oauth". Both defAppName and creatingapp are cleared afterwards, so a second
        /// call made without setting defAppName again finds no entry.
        /// </summary>
        public static Settings CreateApp()
        {
            Settings settings = new Settings();
            String appsdetail = Apps.getApps();
            String defapp = Utils.getSettings("defAppName");
            Dictionary<string, Dictionary<string, String>> apps = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(appsdetail);
            Dictionary<string, String> appdetails = null;
            // Catalogue keys are unique, so at most one entry matches; the comparison is ordinal
            // and case-sensitive.
            foreach (KeyValuePair<string, Dictionary<string, String>> entry in apps)
            {

                if (entry.Key == defapp)
                {
                    appdetails = entry.Value;
                }
            }
            settings.redirecturl = Utils.baseurl() + "/DesktopModules/Redirect/API/Response/Index";
            settings.scope = appdetails["scope"];
            settings.authorize_endpoint = appdetails["authorize"];
            settings.token_endpoint = appdetails["token"];
            settings.resource_endpoipnt = appdetails["resource"];
            settings.apptype = appdetails["type"];
            // Set to oauth whatever the catalogue type is, including for openidconnect entries.
            settings.selectedprotocol = "oauth";
            settings.clientid = "";
            settings.clientsecret = "";
            settings.appname = "";
            Utils.updateSettings("creatingapp", "");
            Utils.updateSettings("defAppName", "");
            return settings;
        }
    }
}
