/*
 * Supplies the provider catalogue as one JSON object literal, where each top-level key names a
 * provider and maps to a flat object of string fields: label, type, image, scope, authorize,
 * token, resource and guide. The lookup in CreateApp compares keys exactly and case-sensitively,
 * so the keys are the names to use, not the labels; for example Google is gapps and Facebook is
 * fbapps. Endpoint text inside braces, angle brackets or square brackets is stored as written, and
 * nothing in this class fills it in.
 */
using System;
using System.Web;

namespace telnevo.Modules.oauthclientsso.Models
{
    /// <summary>
    /// Holds the built-in catalogue of sign-in providers that an administrator can start from.
    /// Configuration.CreateApp reads it and copies one entry's type, scope and endpoints into a new
    /// Settings object. Nothing is written to the site settings from here.
    /// </summary>
    public class Apps
    {
        public static string label, type, scope, authorize, token, resource, guide;

        /// <summary>
        /// Returns the same literal on every call with no parsing or caching, so each caller that
        /// deserializes it gets its own dictionaries and can change them without touching the
        /// catalogue. CreateApp reads it as Dictionary&lt;string, Dictionary&lt;string,
        /// string&gt;&gt;, so every field of every entry has to stay a JSON string; an added nested
        /// object or array would make that deserialization throw.
        /// </summary>
        public static string getApps()
        {
            // In this verbatim string a doubled quote yields one quote character in the JSON, and
            // the tabs and line breaks between entries are plain JSON whitespace. The other and
            // openidconnect entries are blank templates: CreateApp gives both empty scope and
            // endpoints, and they differ only in type. type holds the lowercase spellings oauth or
            // openidconnect, while getConfig's default writes Oauth, so apptype can carry either
            // case. Apart from those two templates, every entry with an empty resource is typed
            // openidconnect, and every oauth entry sets a resource URL.
            String appsList = @"{
""other"": {
		""label"":""Custom OAuth 2.0 App"", ""type"":""oauth"", ""image"":""customapp.png"", ""scope"": """", ""authorize"": """", ""token"": """", ""resource"": """", ""guide"":""""
	},
	""openidconnect"": {
		""label"":""Custom OpenID Connect App"", ""type"":""openidconnect"", ""image"":""customapp.png"", ""scope"": """", ""authorize"": """", ""token"": """", ""resource"": """", ""guide"":""""
	},
""azure"":{""label"":""Azure AD"", ""type"":""oauth"", ""image"":""azure.png"", ""scope"":""openid"",""authorize"":""https://login.microsoftonline.com/[tenant-id]/oauth2/authorize"", ""token"":""https://login.microsoftonline.com/[tenant]/oauth2/token"",""resource"":""https://login.windows.net/common/openid/resource"", ""guide"":""https://guides.vendor.example/guide-to-configure-azure-ad-as-oauth-openid-connect-server""},
                            ""cognito"":{""label"":""AWS Cognito"", ""type"":""oauth"", ""image"":""cognito.png"", ""scope"":""openid"",""authorize"":""https://<cognito-app-domain>/oauth2/authorize"", ""token"":""https://<cognito-app-domain>/oauth2/token"",""resource"":""https://<cognito-app-domain>/oauth2/resource"", ""guide"":""https://guides.vendor.example/sso-wordpress-using-aws-cognito-openid-connect-protocol/""},
""adfs"":{""label"":""ADFS"", ""type"":""openidconnect"", ""image"":""adfs.png"", ""scope"":""openid"",""authorize"":""https://{yourADFSDomain}/adfs/oauth2/authorize/"", ""token"":""https://{yourADFSDomain}/adfs/oauth2/token/"",""resource"":"""", ""guide"":""""},

""whmcs"":{""label"":""WHMCS"", ""type"":""oauth"", ""image"":""whmcs.png"", ""scope"":""openid profile email"",""authorize"":""https://{yourWHMCSdomain}/oauth/authorize.php"", ""token"":""https://{yourWHMCSdomain}/oauth/token.php"",""resource"":""https://{yourWHMCSdomain}/oauth/resource.php?access_token="", ""guide"":""https://guides.vendor.example/guide-to-configure-whmcs-oauth-openid-connect-server/""},
            
""keycloak"":{""label"":""Keycloak"", ""type"":""openidconnect"", ""image"":""keycloak.png"", ""scope"":""openid"",""authorize"":""{your-domain}/auth/realms/{realm}/protocol/openid-connect/auth"", ""token"":""{your-domain}/auth/realms/{realm}/protocol/openid-connect/token"",""resource"":""{your-domain}/auth/realms/{realm}/protocol/openid-connect/resource"", ""guide"":""https://guides.vendor.example/guide-to-configure-keycloak-as-oauth-server/""},

""slack"":{""label"":""Slack"", ""type"":""oauth"", ""image"":""slack.png"", ""scope"":""users.profile:read"",""authorize"":""https://slack.com/oauth/authorize"", ""token"":""https://slack.com/api/oauth.access"",""resource"":""https://slack.com/api/users.profile.get"", ""guide"":""https://guides.vendor.example/guide-to-configure-slack-as-oauth-server/""},

""discord"":{""label"":""Discord"", ""type"":""oauth"", ""image"":""discord.png"", ""scope"":""identify email"",""authorize"":""https://discordapp.com/api/oauth2/authorize"", ""token"":""https://discordapp.com/api/oauth2/token"",""resource"":""https://discordapp.com/api/users/@me"", ""guide"":""http://guides.vendor.example/guide-to-configure-discord-as-oauth-server""},

""invisioncommunity"":{""label"":""Invision Community"", ""type"":""oauth"", ""image"":""invis.png"", ""scope"":""email"",""authorize"":""https://{invision-community-domain}/oauth/authorize/"", ""token"":""https://{invision-community-domain}/oauth/token/"",""resource"":""https://{invision-community-domain}/oauth/me"", ""guide"":""https://guides.vendor.example/guide-to-invision-community-client-with-wordpress""},

""bitrix24"":{""label"":""Bitrix24"", ""type"":""oauth"", ""image"":""bitrix24.png"", ""scope"":""user"",""authorize"":""https://{your-id}.bitrix24.com/oauth/authorize"", ""token"":""https://{your-id}.bitrix24.com/oauth/token"",""resource"":""https://{your-id}.bitrix24.com/rest/user.current.json?auth="", ""guide"":""https://guides.vendor.example/sso-wordpress-using-aws-cognito-openid-connect-protocol/""},

""wso2"":{""label"":""AWS Cognito"", ""type"":""oauth"", ""image"":""wso2.png"", ""scope"":"""",""authorize"":""https://<wso2-app-domain>/wso2/oauth2/authorize"", ""token"":""https://<wso2-app-domain>/wso2/oauth2/token"",""resource"":""https://<wso2-app-domain>/wso2/oauth2/resource"", ""guide"":""https://guides.vendor.example/guide-to-configure-wso2-sso-oauth-server""},

""okta"":{""label"":""Okta"", ""type"":""openidconnect"", ""image"":""okta.png"", ""scope"":""openid"",""authorize"":""https://{yourOktaDomain}.com/oauth2/default/v1/authorize"", ""token"":""https://{yourOktaDomain}.com/oauth2/default/v1/token"",""resource"":"""", ""guide"":""https://guides.vendor.example/guide-to-configure-okta-as-openid-connect-server/""},


""gapps"":{""label"":""Google"", ""type"":""oauth"", ""image"":""google.png"", ""scope"":""email profile"",""authorize"":""https://accounts.google.com/o/oauth2/auth"", ""token"":""https://www.googleapis.com/oauth2/v4/token"",""resource"":""https://www.googleapis.com/oauth2/v1/userinfo"", ""guide"":""https://guides.vendor.example/guide-to-configure-okta-as-openid-connect-server/""},

""onelogin"": {

        ""label"":""OneLogin"", ""type"":""openidconnect"", ""image"":""onelogin.png"", ""scope"": ""openid"", ""authorize"": ""https://<site-url>.onelogin.com/oidc/auth"", ""token"": ""https://<site-url>.onelogin.com/oidc/token"", ""resource"": """", ""guide"":""https://guides.vendor.example/guide-to-configure-onelogin-as-openid-connect-server/""},
""fbapps"": {
		""label"":""Facebook"", ""type"":""oauth"", ""image"":""facebook.png"", ""scope"": ""public_profile email"", ""authorize"": ""https://www.facebook.com/dialog/oauth"", ""token"": ""https://graph.facebook.com/v2.8/oauth/access_token"", ""resource"": ""https://graph.facebook.com/me/?fields=id,name,email,age_range,first_name,gender,last_name,link"", ""guide"":""http://guides.vendor.example/guide-to-configure-facebook-as-oauth-server/""},
	""gluu"": {
		""label"":""Gluu Server"", ""type"":""oauth"", ""image"":""gluu.png"", ""scope"": ""openid"", ""authorize"": ""http://<gluu-server-domain>/oxauth/restv1/authorize"", ""token"": ""http://<gluu-server-domain>/oxauth/restv1/token"", ""resource"": ""http:///<gluu-server-domain>/oxauth/restv1/resource"", ""guide"":""https://guides.vendor.example/guide-configure-gluu-oauth-server/""
	},
	""linkedin"": {
		""label"":""LinkedIn"", ""type"":""oauth"", ""image"":""linkedin.png"", ""scope"": ""r_basicprofile"", ""authorize"": ""https://www.linkedin.com/oauth/v2/authorization"", ""token"": ""https://www.linkedin.com/oauth/v2/accessToken"", ""resource"": ""https://api.linkedin.com/v2/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-linkedin-oauthopenid-connect-server/""
	},
	""strava"": {
		""label"":""Strava"", ""type"":""oauth"", ""image"":""strava.png"", ""scope"": ""public"", ""authorize"": ""https://www.strava.com/oauth/authorize"", ""token"": ""https://www.strava.com/oauth/token"", ""resource"": ""https://www.strava.com/api/v3/athlete"", ""guide"":""https://guides.vendor.example/guide-to-configure-strava-as-oauth-server/""
	},
	""fitbit"": {
		""label"":""FitBit"", ""type"":""oauth"", ""image"":""fitbit.png"", ""scope"": ""profile"", ""authorize"": ""https://www.fitbit.com/oauth2/authorize"", ""token"": ""https://api.fitbit.com/oauth2/token"", ""resource"": ""https://www.fitbit.com/1/user"", ""guide"":""https://guides.vendor.example/guide-to-configure-fitbit-as-oauth-server/""
	},
	""box"": {
		""label"":""Box"", ""type"":""oauth"", ""image"":""box.png"", ""scope"": ""root_readwrite"", ""authorize"": ""https://account.box.com/api/oauth2/authorize"", ""token"": ""https://api.box.com/oauth2/token"", ""resource"": ""https://api.box.com/2.0/users/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-box-as-oauth-server/""
	},
	""github"": {
		""label"":""GitHub"", ""type"":""oauth"", ""image"":""github.png"", ""scope"": ""user repo"", ""authorize"": ""https://github.com/login/oauth/authorize"", ""token"": ""https://github.com/login/oauth/access_token"", ""resource"": ""https://api.github.com/user"", ""guide"":""http://guides.vendor.example/guide-to-configure-github-as-oauth-server""
	},
	""gitlab"": {
		""label"":""GitLab"", ""type"":""oauth"", ""image"":""gitlab.png"", ""scope"": ""read_user"", ""authorize"": ""https://gitlab.com/oauth/authorize"", ""token"": ""http://gitlab.com/oauth/token"", ""resource"": ""https://gitlab.com/api/v4/user"", ""guide"":""https://guides.vendor.example/guide-to-configure-gitlab-as-oauth-server/""
	},
	""clever"": {
		""label"":""Clever"", ""type"":""oauth"", ""image"":""clever.png"", ""scope"": ""read:students read:teachers read:user_id"", ""authorize"": ""https://clever.com/oauth/authorize"", ""token"": ""https://clever.com/oauth/tokens"", ""resource"": ""https://api.clever.com/v1.1/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-clever-oauthopenid-connect-server/""
	},
	""salesforce"": {
		""label"":""Salesforce"", ""type"":""oauth"", ""image"":""salesforce.png"", ""scope"": ""email"", ""authorize"": ""https://login.salesforce.com/services/oauth2/authorize"", ""token"": ""https://login.salesforce.com/services/oauth2/token"", ""resource"": ""https://login.salesforce.com/services/oauth2/resource"", ""guide"":""https://guides.vendor.example/guide-to-configure-salesforce-as-oauth-server/""
	},
	""reddit"": {
		""label"":""Reddit"", ""type"":""oauth"", ""image"":""reddit.png"", ""scope"": ""identity"", ""authorize"": ""https://www.reddit.com/api/v1/authorize"", ""token"": ""https://www.reddit.com/api/v1/access_token"", ""resource"": ""https://www.reddit.com/api/v1/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-reddit-as-oauth-server/""
	},
	""paypal"": {
		""label"":""PayPal"", ""type"":""openidconnect"", ""image"":""paypal.png"", ""scope"": ""openid"", ""authorize"": ""https://www.paypal.com/signin/authorize"", ""token"": ""https://api.paypal.com/v1/oauth2/token"", ""resource"": """", ""guide"":""https://guides.vendor.example/guide-to-configure-paypal-as-oauth-server/""
	},
	""swiss-rx-login"": {
		""label"":""Swiss RX Login"", ""type"":""openidconnect"", ""image"":""swiss-rx-login.png"", ""scope"": ""anonymous"", ""authorize"": ""https://www.swiss-rx-login.ch/oauth/authorize"", ""token"": ""https://swiss-rx-login.ch/oauth/token"", ""resource"": """", ""guide"":""""
	},
	""yahoo"": {
		""label"":""Yahoo"", ""type"":""openidconnect"", ""image"":""yahoo.png"", ""scope"": ""openid"", ""authorize"": ""https://api.login.yahoo.com/oauth2/request_auth"", ""token"": ""https://api.login.yahoo.com/oauth2/get_token"", ""resource"": """", ""guide"":""https://guides.vendor.example/guide-to-configure-yahoo-as-oauth-server/""
	},
	""spotify"": {
		""label"":""Spotify"", ""type"":""oauth"", ""image"":""spotify.png"", ""scope"": ""user-read-private user-read-email"", ""authorize"": ""https://accounts.spotify.com/authorize"", ""token"": ""https://accounts.spotify.com/api/token"", ""resource"": ""https://api.spotify.com/v1/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-spotify-as-oauth-server/""
	},
	""vkontakte"": {
		""label"":""VKontakte"", ""type"":""oauth"", ""image"":""vk.png"", ""scope"": """", ""authorize"": ""https://oauth.vk.com/authorize"", ""token"": ""https://oauth.vk.com/access_token"", ""resource"": ""https://api.vk.com/method/users.get?fields=id,name,email,age_range,first_name,gender,last_name,link&access_token="", ""guide"":""https://guides.vendor.example/guide-to-configure-vkontakte-as-oauth-server/""
	},
	""pinterest"": {
		""label"":""Pinterest"", ""type"":""oauth"", ""image"":""pinterest.png"", ""scope"": ""read_public"", ""authorize"": ""https://api.pinterest.com/oauth/"", ""token"": ""https://api.pinterest.com/v1/oauth/token"", ""resource"": ""https://api.pinterest.com/v1/me/"", ""guide"":""https://guides.vendor.example/guide-to-configure-pinterest-as-oauth-server/""
	},
	""vimeo"": {
		""label"":""Vimeo"", ""type"":""oauth"", ""image"":""vimeo.png"", ""scope"": ""public"", ""authorize"": ""https://api.vimeo.com/oauth/authorize"", ""token"": ""https://api.vimeo.com/oauth/access_token"", ""resource"": ""https://api.vimeo.com/me"", ""guide"":""https://guides.vendor.example/guide-to-configure-vimeo-as-oauth-server/""
	},
	""deviantart"": {
		""label"":""DeviantArt"", ""type"":""oauth"", ""image"":""devart.png"", ""scope"": ""browse"", ""authorize"": ""https://www.deviantart.com/oauth2/authorize"", ""token"": ""https://www.deviantart.com/oauth2/token"", ""resource"": ""https://www.deviantart.com/api/v1/oauth2/user/profile"", ""guide"":""https://guides.vendor.example/guide-to-configure-deviantart-as-oauth-server/""
	},
	""dailymotion"": {""label"":""Dailymotion"", ""type"":""oauth"", ""image"":""dailymotion.png"", ""scope"": ""email"", ""authorize"": ""https://www.dailymotion.com/oauth/authorize"", ""token"": ""https://api.dailymotion.com/oauth/token"", ""resource"": ""https://api.dailymotion.com/user/me?fields=id,username,email,first_name,last_name"", ""guide"":""https://guides.vendor.example/guide-to-configure-dailymotion-as-oauth-server/""
	},
	
	""meetup"": {
		""label"":""Meetup"", ""type"":""oauth"", ""image"":""meetup.png"", ""scope"": ""basic"", ""authorize"": ""https://secure.meetup.com/oauth2/authorize"", ""token"": ""https://secure.meetup.com/oauth2/access"", ""resource"": ""https://api.meetup.com/members/self"", ""guide"":""https://guides.vendor.example/guide-to-configure-meetup-as-oauth-server/""
	},

	""autodesk"": {
		""label"":""Autodesk"", ""type"":""oauth"", ""image"":""autodesk.png"", ""scope"": ""user:read user-profile:read"", ""authorize"": ""https://developer.api.autodesk.com/authentication/v1/authorize"", ""token"": ""https://developer.api.autodesk.com/authentication/v1/gettoken"", ""resource"": ""https://developer.api.autodesk.com/userprofile/v1/users/@me"", ""guide"":""https:///guides.vendor.example/guide-to-configure-autodesk-as-oauth-server/""
	},
	""zendesk"": {
		""label"":""Zendesk"", ""type"":""oauth"", ""image"":""zendesk.png"", ""scope"": ""read write"", ""authorize"": ""https://{subdomain}.zendesk.com/oauth/authorizations/new"", ""token"": ""https://{subdomain}.zendesk.com/oauth/tokens"", ""resource"": ""https://{subdomain}.zendesk.com/api/v2/users"", ""guide"":""https://guides.vendor.example/guide-to-configure-zendesk-as-oauth-server/""
	},
	
}";

            // Some resource values end in an open query parameter, such as access_token= or auth=.
            // The text is returned exactly as written, and this method appends nothing to those
            // URLs.
            return appsList;
        }
    }
}
