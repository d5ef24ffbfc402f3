/*
 * View model that carries one OAuth or OpenID app's configuration between the settings views and
 * the controller, together with the dropdown option lists those views render.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace telnevo.Modules.oauthclientsso.Models

{
    public class Settings
    {
        /// <summary>
        /// This public field starts as "Username", which is the first value PopulateName offers.
        /// </summary>
        public string selecteddisplayname = "Username";

        public string displayappname { get; set; }

        public string redirecturl { get; set; }

        public string clientid { get; set; }

        public string clientsecret { get; set; }

        public string authorize_endpoint { get; set; }

        public string token_endpoint { get; set; }

        public string resource_endpoipnt { get; set; }

        public string scope { get; set; }

        public string email { get; set; }

        public string username { get; set; }

        public string appname { get; set; }

        public string apptype { get; set; }

        /// <summary>
        /// Each option list is paired with a string that holds the chosen value: displayname with
        /// selecteddisplayname, roles with selectedrole, and protocols with selectedprotocol.
        /// </summary>
        public List<SelectListItem> displayname { get; set; }

        public List<SelectListItem> roles { get; set; }

        public string selectedrole { get; set; }

        public List<SelectListItem> protocols { get; set; }

        public string selectedprotocol { get; set; }

        public bool disabled { get; set; }

        public string groupname { get; set; }

        public Dictionary<string, Dictionary<string, string>> appslist { get; set; }
    }
}
