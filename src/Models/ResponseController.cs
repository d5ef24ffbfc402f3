/*
 * Handles the browser redirect back from an OAuth or OpenID Connect provider. It requires "code"
 * and "state", checks that state matches the "oauth_state" cookie, and reads the app name from the
 * second underscore-separated part of state as Base64 UTF-8. The app's stored config chooses
 * between an id-token exchange and an access-token exchange. The resulting profile is checked for
 * provider error keys and then passed to OauthHandler.handlesso, whose string becomes the response
 * body. Every path answers with status 200 and puts any error text, HTML-encoded, in the body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using DotNetNuke.Services.Log.EventLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using telnevo.Modules.oauthclientsso.Controllers;

namespace telnevo.Modules.oauthclientsso.Models
{
    public class ResponseController: DotNetNuke.Web.Api.DnnApiController
    {
        private readonly EventLogController _ec = new EventLogController();
        
        private static readonly IEventLogController eventLog = new EventLogController();

        /// <summary>
        /// No sign-in is needed to reach this action.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public HttpResponseMessage Index()
        {
            // If either parameter is missing, control skips to the final provider-error message.
            if (!(String.IsNullOrEmpty(HttpContext.Current.Request["code"])) && !(String.IsNullOrEmpty(HttpContext.Current.Request["state"])))
            {
                string state = HttpContext.Current.Request["state"];
                // A missing cookie counts as a mismatch, the same as a different value.
                if (HttpContext.Current.Request.Cookies["oauth_state"] == null || HttpContext.Current.Request.Cookies["oauth_state"].Value != state)
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "Invalid state received.");
                }
                // With a state of "abc_bXlhcHA=", the part "bXlhcHA=" is decoded to "myapp"; any
                // parts after the second are ignored.
                string appname = Encoding.UTF8.GetString(Convert.FromBase64String(state.Split('_')[1]));
                if (String.IsNullOrEmpty(appname))
                {
                    return Request.CreateResponse(HttpStatusCode.OK, "No Request Found for this application");
                }else
                {
                    OauthHandler handler = new OauthHandler();
                    string message = "";
                    dynamic profile = null;
                    
                    Dictionary<string, string> config = telnevo.Modules.oauthclientsso.Models.Configuration.getCurrentAppConfig(appname);
                    // Only the exact value "openidconnect" takes the id-token path; any other
                    // apptype uses the access-token path.
                    if (config["apptype"] == "openidconnect")
                    {
                        string idToken = handler.getIdToken(System.Web.HttpContext.Current.Request["code"], config);
                        try
                        {
                            profile = handler.getResourceOwnerFromIdtoken(idToken,config);
                        }catch (Exception e)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, "Error<br>" + HttpUtility.HtmlEncode(e.Message));
                        }
                    }else
                    {   
                        string accessToken = handler.getAccessToken(System.Web.HttpContext.Current.Request["code"], config);
                        try
                        {
                            // The token is saved before it is checked, and a failed save does not
                            // stop the login.
                            telnevo.Modules.oauthclientsso.Models.Configuration.saveConfig(appname,"accesstoken", accessToken);
                        }
                        catch (Exception e)
                        {
                            
                        }
                        if(String.IsNullOrEmpty(accessToken))
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, "Invalid token received.");
                        }
                        // The profile is read from the resource endpoint with the access token.
                        profile = handler.getResourceOwner(accessToken, config);
                    }

                    if (profile != null)
                    {
                        // ContainsKey is resolved at runtime on the dynamic profile, so a profile
                        // without it raises an exception that the catch below turns into an error
                        // message.
                        try
                        {
                            // error_description is checked before error, so the more detailed text
                            // is the one shown.
                            if (profile.ContainsKey("error_description"))
                            {
                                message = (string)profile["error_description"];
                                return Request.CreateResponse(HttpStatusCode.OK, "Error<br>" + HttpUtility.HtmlEncode(message));
                            }
                            if (profile.ContainsKey("error"))
                            {
                                message = (string)profile["error"];
                                return Request.CreateResponse(HttpStatusCode.OK, "Error<br>" + HttpUtility.HtmlEncode(message));
                            }
                        }
                        catch (Exception e)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, "Error<br>" + HttpUtility.HtmlEncode(e.Message));
                        }
                        string response = "";
                        try
                        {
                            // Whatever string handlesso returns is sent back to the browser
                            // unchanged.
                            response = handler.handlesso(config, profile);
                        }catch(Exception e)
                        {
                            return Request.CreateResponse(HttpStatusCode.OK, "Error<br>" + HttpUtility.HtmlEncode(e.Message));
                        }
                        return Request.CreateResponse(HttpStatusCode.OK, response);
                    }
                    // A null profile gives an empty body.
                    return Request.CreateResponse(HttpStatusCode.OK, "");
                }       
            }
            // Uses the provider's error_description if present, otherwise error, otherwise
            // "Invalid Response".
            return Request.CreateResponse(HttpStatusCode.OK, String.IsNullOrEmpty(HttpContext.Current.Request["error_description"])? (String.IsNullOrEmpty(HttpContext.Current.Request["error"])?"Invalid Response":HttpUtility.HtmlEncode(System.Web.HttpContext.Current.Request["error"])):HttpUtility.HtmlEncode(HttpContext.Current.Request["error_description"]));
        }
    }
}
