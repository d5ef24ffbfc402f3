using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using telnevo.Modules.oauthclientsso.Controllers;
using telnevo.Modules.oauthclientsso.Models;
using Xunit;

namespace telnevo.Modules.oauthclientsso.Tests
{
    public class ItemControllerTests : Host
    {
        private static Settings App(string name, string displayName)
        {
            return new Settings { appname = name, displayappname = displayName, apptype = "oauth", clientid = "id", clientsecret = "secret", scope = "", authorize_endpoint = "", token_endpoint = "", resource_endpoipnt = "" };
        }

        private Item[] Index()
        {
            var view = (ViewResult)Request("/Item/Index", "", () => Controller(new ItemController()).Index());
            return ((IEnumerable<Item>)view.Model).ToArray();
        }

        [Fact]
        public void EditCreatesOneLoginButtonPerAppOnceAndDeleteRemovesOne()
        {
            Request("/Settings/Settings", "", () =>
            {
                Configuration.loadConfig(App("First", "First App"));
                Configuration.loadConfig(App("second", "Second App"));
                return 0;
            });

            for (int post = 0; post < 2; post++)
            {
                var result = Request("/Item/Edit", "", () => Controller(new ItemController()).Edit(new Item { ItemId = -1, ModuleId = 1 }));
                Assert.Equal("~/", ((RedirectResult)result).Url);
                Assert.Equal(new[] { "First App:first", "Second App:second" }, Index().Select(item => item.ItemName + ":" + item.ItemDescription));
            }

            Request("/Item/Delete", "itemId=" + Index()[0].ItemId, () => Controller(new ItemController()).Delete(Index()[0].ItemId));
            Assert.Equal(new[] { "second" }, Index().Select(item => item.ItemDescription));
        }
    }
}
