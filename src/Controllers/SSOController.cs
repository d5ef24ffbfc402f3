/*
 * Starts an OAuth authorization code sign-in for a named app by redirecting the browser to that
 * app's authorize endpoint. The sso action reads option and appname from the query string, records
 * flags and the return address in response cookies, then builds the request from the app's stored
 * configuration. A random state value tagged with the app name is sent both in the oauth_state
 * cookie and in the authorize URL. The action writes the redirect straight to the response instead
 * of returning a result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Web.Mvc.Framework.ActionFilters;
using DotNetNuke.Web.Mvc.Framework.Controllers;
using telnevo.Modules.oauthclientsso.Components;
using telnevo.Modules.oauthclientsso.Models;

namespace telnevo.Modules.oauthclientsso.Controllers
{
        public class SSOController : DnnController
        {
                // GET: SSO
                public ActionResult Index()
                {
                        return View();
                }

                private readonly static IEventLogController eventLog = new EventLogController();

                private DotNetNuke.Services.Log.EventLog.EventLogController _ec = new EventLogController();

                public void sso()
                {
            string opt = Request.QueryString["option"];
            string appname = Request.QueryString["appname"];
            string relaystate_str = "";
           


            if(opt == "testconfig")
            {
                HttpCookie testconfigCookie = null;
                // The check looks at cookies already added to this response, not at those the
                // browser sent, and decides between adding a new cookie and overwriting the value.
                if (!System.Web.HttpContext.Current.Response.Cookies.AllKeys.Contains("testconfig"))
                {
                    testconfigCookie = new HttpCookie("testconfig", "true");
                    System.Web.HttpContext.Current.Response.SetCookie(testconfigCookie);
                }
                else
                {
                    System.Web.HttpContext.Current.Response.Cookies["testconfig"].Value = "true";
                }
            }

            if (!String.IsNullOrEmpty(opt) && opt == "oauthredirect")
            {
                                HttpCookie redirect_uri = null;
                                // Only the oauthredirect option stores the redirectto address, in
                                // the redirect_uri cookie; other options leave that cookie
                                // untouched.
                                relaystate_str = Request.QueryString["redirectto"];

                                if (!System.Web.HttpContext.Current.Response.Cookies.AllKeys.Contains("redirect_uri"))
                            {
                                        redirect_uri = new HttpCookie("redirect_uri", relaystate_str);
                                        System.Web.HttpContext.Current.Response.SetCookie(redirect_uri);
                                }
                                else
                                {
                            System.Web.HttpContext.Current.Response.Cookies["redirect_uri"].Value = relaystate_str;
                                }

                        }

            Dictionary<string, string> customAppConfigs = telnevo.Modules.oauthclientsso.Models.Configuration.getCurrentAppConfig(appname);
            
            
                byte[] randomBytes = new byte[16];
                using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomBytes);
                }


                // 16 random bytes encode to 24 Base64 characters ending in ==, which are stripped
                // to leave 22. The appname follows after an underscore in its own Base64 form; for
                // example, app gives YXBw.
                string state = Convert.ToBase64String(randomBytes).Replace("=","") + "_" + Convert.ToBase64String(UTF8Encoding.UTF8.GetBytes(appname));
                System.Web.HttpContext.Current.Response.SetCookie(new HttpCookie("oauth_state", state));
                string response_type = "code";
                // The dictionary indexer throws KeyNotFoundException if the app's config lacks
                // clientid, scope, redirecturl or authorize_endpoint.
                string clientid = customAppConfigs["clientid"];
                string scope = customAppConfigs["scope"];
                string redirecturl = customAppConfigs["redirecturl"];
                string authorizeUrl = customAppConfigs["authorize_endpoint"];
                // An endpoint that already has a query string, such as /authorize?tenant=x, gets
                // the parameters after an & instead of a second ?.
                string firstChar = authorizeUrl.Contains("?") ? "&" : "?";
                        // state is URL-encoded because its Base64 parts may contain + and /
                        // characters.
                        string authorizeRequestUrl = authorizeUrl + firstChar + "client_id=" + HttpUtility.UrlEncode(clientid) + "&scope=" + HttpUtility.UrlEncode(scope) + "&redirect_uri=" + HttpUtility.UrlEncode(redirecturl) + "&response_type=" + response_type +"&state=" + HttpUtility.UrlEncode(state);

                Response.Redirect(authorizeRequestUrl);
                Response.End();
            
        }
    }
}
