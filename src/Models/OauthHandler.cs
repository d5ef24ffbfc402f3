/*
 * Runs the server side of an OAuth authorization-code sign-in for a DotNetNuke portal. It swaps
 * the code for tokens at the configured token endpoint, then reads the user's claims either by
 * decoding the ID token payload or by calling the user-info endpoint. It then finds, creates or
 * updates the matching portal user, assigns a role and logs the user in. getAccessToken and
 * getIdToken both go through getToken, and their claim dictionaries feed handlesso, which reads
 * claims via getNestedAttribute and assigns roles via RoleMappingHandler and AddRoleToUser. Many
 * failure paths write a message to the current HTTP response and end it instead of returning.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;

using System.Net;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using DotNetNuke.Entities.Portals;

using System.Collections.Generic;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;

using System.Web.Script.Serialization;
using DotNetNuke.Common.Utilities;
using System.Security.Cryptography;
using DotNetNuke.Services.Log.EventLog;

namespace telnevo.Modules.oauthclientsso.Models
{


    /// <summary>
    /// Every public method reads its settings from the currentapp dictionary. A missing key such as
    /// "clientid" or "token_endpoint" throws KeyNotFoundException from the indexer.
    /// </summary>
    public class OauthHandler
    {
        private static readonly IEventLogController eventLog = new EventLogController();
        private EventLogController _ec = new EventLogController();
        /// <summary>
        /// Read once when the handler is constructed, so the instance must be created during a
        /// request for the portal whose users handlesso looks up and logs in.
        /// </summary>
        private PortalSettings ps = PortalSettings.Current;

        /// <summary>
        /// Returns the access token from the token endpoint's JSON reply, or "" when the reply has
        /// no "access_token" key or parsing throws. A provider error is written to the response and
        /// the response is ended.
        /// </summary>
        public string getAccessToken(string code, Dictionary<string,string> currentapp)
        {           

            string redirect_uri = currentapp["redirecturl"];
            string client_id = currentapp["clientid"];
            string grant_type = "authorization_code";
            string client_secret = currentapp["clientsecret"];
            string token_endpoint = currentapp["token_endpoint"];           
            string jsonbody = getToken(token_endpoint, grant_type, client_id, client_secret, code, redirect_uri);
            
            try
            {

                JavaScriptSerializer js = new JavaScriptSerializer();
                // JavaScriptSerializer turns a JSON object into a Dictionary<string, object>,
                // which is why ContainsKey and string indexers work on the dynamic result.
                var tokenjson = js.Deserialize<dynamic>(jsonbody);
                string error_description = "";
                // "error_description" is checked before "error", so only the more descriptive
                // message is shown when both are present.
                if (tokenjson.ContainsKey("error_description"))
                { 
                        error_description = tokenjson["error_description"];
                        HttpContext.Current.Response.Write("Error: " + HttpUtility.HtmlEncode(error_description));
                    HttpContext.Current.Response.End();
                    
                }
                else if(tokenjson.ContainsKey("error"))
                {
                        error_description = tokenjson["error"];
                        HttpContext.Current.Response.Write("Error: " + HttpUtility.HtmlEncode(error_description));
                        HttpContext.Current.Response.End();
                    
                 
                    
                }
                if(tokenjson.ContainsKey("access_token"))
                        return tokenjson["access_token"];
                    
      
            }
            catch (Exception e)
            {
                
            }

            return "";
        

        }

        /// <summary>
        /// Makes the same exchange as getAccessToken but returns the ID token. The parsing is not
        /// wrapped in a try block, so a reply that is not JSON throws to the caller.
        /// </summary>
        public string getIdToken(string code, Dictionary<string, string> currentapp)
        {
            string redirect_uri = currentapp["redirecturl"];
            string client_id = currentapp["clientid"];
            string grant_type = "authorization_code";
            string client_secret = currentapp["clientsecret"];
            string token_endpoint = currentapp["token_endpoint"];

            string jsonbody = getToken(token_endpoint, grant_type, client_id, client_secret, code, redirect_uri);
            JavaScriptSerializer js = new JavaScriptSerializer();
            var tokenjson = js.Deserialize<dynamic>(jsonbody);
            string error_description = "";
            if (tokenjson.ContainsKey("error_description"))
            {
                error_description = tokenjson["error_description"];
                HttpContext.Current.Response.Write("Error: " + HttpUtility.HtmlEncode(error_description));
                HttpContext.Current.Response.End();


            }
            else if (tokenjson.ContainsKey("error"))
            {
                error_description = tokenjson["error"];
                HttpContext.Current.Response.Write("Error: " + HttpUtility.HtmlEncode(error_description));
                HttpContext.Current.Response.End();
            }
            // The ID token is returned only when the reply also carries an access token. A reply
            // with just "id_token" yields "".
            if (tokenjson.ContainsKey("id_token") && tokenjson.ContainsKey("access_token"))
            {
                return tokenjson["id_token"];
                    
            }
                
            return "";

        }

        /// <summary>
        /// Posts the authorization-code grant and returns the raw response body, whether the
        /// request succeeded or the server returned an error status. The client credentials are
        /// sent both in an HTTP Basic header and as form fields.
        /// </summary>
        public string  getToken(string token_endpoint, string granttype, string clientid, string clientsecret, string authcode, string redirecturi)
        {
            // Basic credentials are base64 of "id:secret". For example, id "abc" and secret "xyz"
            // give "abc:xyz", which becomes "YWJjOnh5eg==".
            string credentials = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(clientid + ":" + clientsecret));

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(token_endpoint);
           
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.Headers.Add("Authorization", "Basic " + credentials);
            // This is a process-wide setting. It has to be in place before GetRequestStream below,
            // because that call opens the connection.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                // Each value is URL-encoded, so "&" or "=" inside a secret or code cannot split a
                // field. The placeholders are numbered out of order: {2} is the redirect URI and
                // {0} is the grant type.
                string body = System.String.Format("&redirect_uri={2}&grant_type={0}&client_id={1}&client_secret={3}&code={4}", HttpUtility.UrlEncode(granttype), HttpUtility.UrlEncode(clientid), HttpUtility.UrlEncode(redirecturi), HttpUtility.UrlEncode(clientsecret), HttpUtility.UrlEncode(authcode));
                streamWriter.Write(body);
                streamWriter.Flush();
                streamWriter.Close();
            }
            string result = "";
            try
            {
                // Replaces the process-wide certificate callback with one that accepts a server
                // certificate only when no SSL policy errors were reported.
                ServicePointManager.ServerCertificateValidationCallback = delegate (object senderX, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
                using (var response = request.GetResponse() as HttpWebResponse)
                {

                    // If the response is missing or not an HttpWebResponse, result stays "".
                    if (request.HaveResponse)
                    {
                        if (response != null)

                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {

                                result = reader.ReadToEnd();
                            }
                    }

                }
    
                return result;
            }
            catch (WebException ex)
            {
                string error = "";
                if (ex.Response != null)
                {
                    using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                    {

                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {

                            error = reader.ReadToEnd();
                        }
                    }
                }
                return error;
            }


        }

        /// <summary>
        /// Returns the JWT payload's claims as a dictionary. The payload is the second
        /// dot-separated segment, converted from base64url to base64 and then parsed as JSON.
        /// </summary>
        public object getResourceOwnerFromIdtoken(string idtoken, Dictionary<string, string> currentapp)
        {
            string[] arrjwt = idtoken.Split('.');
            string resowner = "";

            try
            {

                // A token with no dot throws IndexOutOfRangeException here. The catch below then
                // prints the whole token, because arrjwt has only one element.
                if (!string.IsNullOrEmpty(arrjwt[1]))
                {
                    if (arrjwt[1].Length % 4 != 0)
                    {
                        // Base64 needs a length that is a multiple of 4. For example, the
                        // 10-character segment "eyJhIjoxfQ" gets two "=" added to reach 12.
                        while (arrjwt[1].Length % 4 != 0)
                        {
                            arrjwt[1] += "=";
                        }
                    }
                    // Swapping '-' to '+' and '_' to '/' maps base64url to standard base64.
                    // "eyJhIjoxfQ==" decodes to {"a":1}.
                    resowner = Encoding.UTF8.GetString(Convert.FromBase64String(arrjwt[1].Replace('-', '+').Replace('_', '/')));                 
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    return js.Deserialize<dynamic>(resowner);
                }          
            }
            catch (Exception ex)
            {
                    // Reached on bad base64 or bad JSON. It shows the undecoded payload segment,
                    // or the whole token when there is no second segment.
                    HttpContext.Current.Response.Write("Invalid Idtoken Received" + "<br>" + "idtoken=" + HttpUtility.HtmlEncode(arrjwt.Length > 1 ? arrjwt[1] : idtoken));
                    HttpContext.Current.Response.End();
                

            }

            // Reached only when the payload segment is empty. It returns an empty string, not
            // null.
            return "";
        }
        /// <summary>
        /// Calls the user-info endpoint with the access token as a Bearer header and returns the
        /// parsed JSON claims.
        /// </summary>
        public object getResourceOwner(string accesstoken, Dictionary<string, string> currentapp)
        {
            String resource_endpoint = currentapp["resource_endpoint"];

            string resowner = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create( resource_endpoint);
                request.ContentType = "application/json";
                request.Method = "GET";
                request.Headers.Add("Authorization", "Bearer " + accesstoken);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object senderX, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; };
                using (var response = request.GetResponse() as HttpWebResponse)
                {

                    if (request.HaveResponse)
                    {
                        if (response != null)

                            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                            {

                                resowner = reader.ReadToEnd();
                            }
                    }

                }
                JavaScriptSerializer js = new JavaScriptSerializer();
                return  js.Deserialize<dynamic>(resowner);
                

            }
            catch (WebException ex)
            {
                // An error status with a body is parsed with Json.NET rather than
                // JavaScriptSerializer, so the caller gets a Json.NET object describing the
                // provider's error instead of a dictionary.
                if (ex.Response != null)
                {
                    using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                    {
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();
                            return JsonConvert.DeserializeObject(result);
                        }
                    }
                }
            }

            // Returned when the request failed without any response. handlesso reports a null
            // claim set as missing user info.
            return null;
        }

        /// <summary>
        /// Returns HTML for the caller to render in test mode or on early failure. Otherwise it
        /// signs the user in, redirects if a return URL cookie is set, and returns "" when there is
        /// nothing to show.
        /// </summary>
        public string handlesso(Dictionary<string, string> currentapp, dynamic resourceowner)
        {
            if (resourceowner == null)
            {
                return "<p>Could not get info from user info endpoint. It is either empty or invalid.</p>";                  
            }         
            string username = "";
            string email = "";
            string displayname = "";
            string testconfigattslist = "";
            // Test mode only lists the received claims. No user is created or logged in.
            if (HttpContext.Current.Request.Cookies.AllKeys.Contains("testconfig") && HttpContext.Current.Request.Cookies["testconfig"].Value == "true")
            {
                testconfigattslist = "<html><body><h4>Test Configuration</h4><table border='1'><tr><td style='padding:9px;13px;'>Attribute Name</td><td style='padding:9px;13px;'>Attribute Value</td></tr><tr></tr>";
                testconfigattslist += getTestAttr(resourceowner);
                testconfigattslist += "</table>";
                testconfigattslist += "<input type='button' style='background-color: #51afce;border: 2px solid skyblue; color: white; padding: 12px 23px;text-align: center;text-decoration: none;display: inline-block;font-size: 16px;margin: 16px 0px;cursor: pointer; ' Value='Done' id='close' onclick='window.close()' /></body></html>";
                // Overwrites the cookie with an empty value, so a later callback no longer matches
                // "true" and goes through the normal sign-in.
                HttpContext.Current.Response.Cookies["testconfig"].Value = "";
              
               
                return testconfigattslist;
            }
            var signin = false;
            var newuser = true;
            // The configured claim names are searched through the whole nested claim tree. An
            // empty setting leaves the value as "".
            if (!String.IsNullOrEmpty(currentapp["username_attr"]))
                username = getNestedAttribute(currentapp["username_attr"], resourceowner);
            if (!String.IsNullOrEmpty(currentapp["email_attr"]))
                email = getNestedAttribute(currentapp["email_attr"], resourceowner);

            // No account can be matched or created without a username, so the request stops here.
            if (String.IsNullOrEmpty(username))
            {
                HttpContext.Current.Response.Write("Username attribute not received. Please check your attribute configuration.");
                HttpContext.Current.Response.End();
            }

            // No separate display-name claim is read. Existing users also get their display name
            // reset to the username on every login.
            displayname = username;
            try
            {

                UserInfo objUser = UserController.GetUserByName(ps.PortalId, username);

                if(objUser == null )
                {
                    objUser = UserController.GetUserByEmail(ps.PortalId, email);
                }
                if (objUser == null)
                {

                    // The account gets a generated 12-character password. This sign-in flow never
                    // uses it.
                    objUser = new UserInfo();
                    objUser.Username = username;
                    objUser.PortalID = ps.PortalId;
                    objUser.DisplayName = displayname;
                    objUser.Email = email;                  
                    objUser.Membership.Password = UserController.GeneratePassword(12);
                    // If creation fails, signin stays false and no login happens, but the redirect
                    // check below still runs.
                    if (UserController.CreateUser(ref objUser) == UserCreateStatus.Success)
                    {

                        // currentapp["selectedrole"] throws when the key is absent, and that
                        // exception lands in the catch below. RoleMappingHandler's default-role
                        // fallback applies only when the key exists with a null value.
                        RoleMappingHandler(newuser, currentapp["selectedrole"], objUser, DateTime.MaxValue);
                        signin = true;
                    }
                    
                }
                else{
                    newuser = false;

                    objUser.PortalID = ps.PortalId;
                    objUser.DisplayName = displayname;
                    // An existing email is kept when the provider sent none.
                    if (!String.IsNullOrEmpty(email))
                        objUser.Email = email;
                    RoleMappingHandler(newuser, currentapp["selectedrole"], objUser, DateTime.MaxValue);
                    
                    if (objUser != null)
                    {

                        UserController.UpdateUser(objUser.PortalID, objUser);
                        signin = true;
                    }


                }
                if (signin)
                {
                    // Logs in with an empty IP string and without a persistent cookie.
                    UserController.UserLogin(ps.PortalId, objUser, ps.PortalName, "", false);
                }
                
            }
            catch (Exception ex)
            {
                HttpContext.Current.Response.Write("Exception="+HttpUtility.HtmlEncode(ex.Message));
                HttpContext.Current.Response.End();
            }
            
            // A non-empty redirect_uri cookie sends the browser there after sign-in. Without one,
            // the method returns "" and the caller chooses what to show.
            if (HttpContext.Current.Request.Cookies.AllKeys.Contains("redirect_uri"))
            {
                if (!String.IsNullOrEmpty(HttpContext.Current.Request.Cookies["redirect_uri"].Value))
                {
                    var returnUrl = HttpContext.Current.Request.Cookies["redirect_uri"].Value;
                    HttpContext.Current.Response.Redirect(returnUrl);
                    HttpContext.Current.Response.End();
                }
 
            }
            return "";
        }

        /// <summary>
        /// Builds table rows for every leaf claim, threading the accumulated HTML through the
        /// recursion as teststring. Nested objects add no row of their own; their keys appear
        /// without a parent prefix. For example, {"sub":"1","address":{"city":"X"}} gives rows
        /// sub=1 and city=X.
        /// </summary>
        public string getTestAttr(dynamic resourceowner, string teststring = "")
        {
            try
            {
                if (resourceowner == null)
                    return null;
                foreach (var attr in resourceowner)
                {
                    
                    if (attr.Value is Dictionary<string, dynamic>)
                    {

                        teststring = getTestAttr(attr.Value, teststring);
                    }
                    else
                    {
                        teststring += "<tr><td>" + HttpUtility.HtmlEncode(Convert.ToString(attr.Key)) + "</td><td>" + HttpUtility.HtmlEncode(Convert.ToString(attr.Value)) + "</td></tr>";
                    }
                }

            }
            catch (Exception ex)
            {
                // On failure, the exception message replaces the rows built so far.
                return ex.Message;
            }
            return teststring;
        }

        /// <summary>
        /// Searches depth-first in entry order, so a match inside an earlier nested object beats a
        /// later top-level key. For example, with key "email",
        /// {"profile":{"email":"a"},"email":"b"} gives "a". Returns "" when nothing matches.
        /// </summary>
        public string getNestedAttribute(string key, dynamic resourceowner)
        {
            try
            {
                foreach (var att in resourceowner)
                {
                    // A key whose value is an object is only searched into and never returned
                    // itself.
                    if (att.Value is Dictionary<string, dynamic>)
                    {
                        string nested = getNestedAttribute(key, att.Value);
                        if (!String.IsNullOrEmpty(nested))
                            return nested;
                    }
                    else if (att.Key == key)
                    {
                        // The return converts the dynamic value to string, so the matched claim
                        // must be a JSON string. A number or boolean throws at runtime, which the
                        // catch below reports.
                        return att.Value;
                    }

                }
            }
            catch(Exception ax)
            {
                HttpContext.Current.Response.Write("ex.message="+HttpUtility.HtmlEncode(ax.Message));
                HttpContext.Current.Response.End();
            }
            return "";
        }

        /// <summary>
        /// Assigns the configured role, or the "defaultrole" setting when the configured role is
        /// null. Existing users already in Administrators are left unchanged, while new users
        /// always go through the assignment.
        /// </summary>
        public void RoleMappingHandler(bool newuser, string selectedrole, UserInfo user, DateTime expiry)
        {
            try
            {



                if (!newuser && user.IsInRole("Administrators"))
                    return;

                if (selectedrole == null)
                {
                    selectedrole = Utils.getSettings("defaultrole");

                }
                AddRoleToUser(user, selectedrole, DateTime.MaxValue);
                return;


            }
            catch (Exception ex)
            {
                HttpContext.Current.Response.Write("User creation failed...." + HttpUtility.HtmlEncode(ex.Message));
                HttpContext.Current.Response.End();
            }
            return;
        }

        /// <summary>
        /// Returns false without assigning anything when the role name does not exist in the user's
        /// portal.
        /// </summary>
        public bool AddRoleToUser(UserInfo user, string roleName, DateTime expiry)
        {

            bool succeeded = false;
            var roleController = new RoleController();
            var role = roleController.GetRoleByName(user.PortalID, roleName);
            if (role != null && user != null)
            {
                succeeded = user.IsInRole(roleName);
                // DateTime.MinValue as the effective date makes the role apply immediately, and it
                // lasts until expiry.
                roleController.AddUserRole(user.PortalID, user.UserID, role.RoleID, DateTime.MinValue, expiry);
                // The user is reloaded by id, and success is judged from the reloaded record
                // rather than the object passed in.
                user = UserController.GetUserById(user.PortalID, user.UserID);
                succeeded = user.IsInRole(roleName);

            }

            return succeeded;
        }
    }
}
