/*
 * Drives SettingsController through the pages a browser opens, and judges each Settings GET by the
 * view name it chooses. With nothing stored it chooses Apps, after a catalogue entry SaveSettings,
 * after a stored app is opened the empty name, and with apps stored AppsList. A catalogue entry or
 * opened app shapes only the Settings GET that follows, and the next one returns to the list.
 * Saves that cannot be stored must throw and leave the stored list as it was.
 */
using System;
using System.Web.Mvc;
using Newtonsoft.Json;
using telnevo.Modules.oauthclientsso.Controllers;
using telnevo.Modules.oauthclientsso.Models;
using Xunit;

namespace telnevo.Modules.oauthclientsso.Tests
{
    public class SettingsControllerTests : Host
    {
        [Fact]
        public void CatalogueEntryOpensTheSettingsPageFilledFromIt()
        {
            Assert.Equal("Apps", Get("Settings").ViewName);

            // CreateApp answers the GetPage view, whose link leads back to the module's page on
            // tab 1, module 1.
            ViewResult page = Get("CreateApp", "defappname=gapps");
            Assert.Equal("GetPage", page.ViewName);
            Assert.StartsWith("/tabid/1/ctl/Module/ModuleId/1?ReturnUrl=", (string)page.ViewData["viewurl"]);

            ViewResult form = Get("Settings");
            var settings = (Settings)form.Model;
            Assert.Equal("SaveSettings", form.ViewName);
            Assert.Equal(new[] { "email profile", "https://accounts.google.com/o/oauth2/auth", "https://www.googleapis.com/oauth2/v4/token", "https://www.googleapis.com/oauth2/v1/userinfo" },
                new[] { settings.scope, settings.authorize_endpoint, settings.token_endpoint, settings.resource_endpoipnt });
            // The redirect URL is the module's Web API callback path under the request's site.
            Assert.Equal(Site + "/DesktopModules/Redirect/API/Response/Index", settings.redirecturl);
            Assert.Equal("Apps", Get("Settings").ViewName);
        }

        [Fact]
        public void StoredAppIsListedThenOpenedWithItsValues()
        {
            Save(App("MyApp", "My App", "http://127.0.0.1:1"));

            ViewResult list = Get("Settings");
            Assert.Equal("AppsList", list.ViewName);
            // The stored list is JSON keyed by the lower-cased app name, so "MyApp" appears as
            // "myapp".
            Assert.Contains("\"myapp\":", (string)list.ViewData["appslist"]);

            Get("GetPage", "appname=myapp");
            ViewResult form = Get("Settings");
            var settings = (Settings)form.Model;
            Assert.Equal("", form.ViewName);
            Assert.Equal(new[] { "myapp", "My App", "id", "secret", "http://127.0.0.1:1/resource", "Subscribers" },
                new[] { settings.appname, settings.displayappname, settings.clientid, settings.clientsecret, settings.resource_endpoipnt, settings.selectedrole });
            Assert.True(settings.disabled);
            Assert.Equal("AppsList", Get("Settings").ViewName);
        }

        [Fact]
        public void SaveThatCannotBeStoredFailsAndLeavesTheStoredList()
        {
            Save(App("", "First"));
            // A second app with the same empty name is refused with ArgumentException, and the
            // first app's values stay stored.
            Assert.Throws<ArgumentException>(() => Save(App("", "Second")));
            Assert.Equal("First", Configuration.getCurrentAppConfig("")["displayappname"]);

            // An unparseable stored list makes the next save throw a JSON error, and the stored
            // text is left unchanged.
            Utils.updateSettings("appslist", "{");
            Assert.ThrowsAny<JsonException>(() => Save(App("MyApp", "My App")));
            Assert.Equal("{", Utils.getSettings("appslist"));
        }

        [Fact]
        public void DeleteConfigClearsTheAppsAndTheLoginButtons()
        {
            Save(App("MyApp", "My App"));
            Request("/Item/Edit", "", () => Controller(new ItemController()).Edit(new Item { ModuleId = 1 }));
            Assert.Single(Index());

            // Only the list's form, posted with its anti-forgery token, deletes.
            Assert.False(Invoke(new SettingsController(), "DeleteConfig", "GET", ""));
            // A POST without the token is stopped by the anti-forgery check before anything is
            // cleared, so the list still shows afterwards.
            Assert.Throws<HttpAntiForgeryException>(() => Invoke(new SettingsController(), "DeleteConfig", "POST", ""));
            Assert.Equal("AppsList", Get("Settings").ViewName);
            Assert.True(Invoke(new SettingsController(), "DeleteConfig", "POST", "", token: true));
            Assert.Equal("/", Context.Response.RedirectLocation);
            Assert.Equal("Apps", Get("Settings").ViewName);
            Assert.Empty(Index());
        }
    }
}
