/*
 * Checks the login buttons that ItemController keeps for saved apps. Edit, posted twice after two
 * apps are saved, must leave exactly one button per app, named by its display name and described
 * by its lower-cased app name. Delete must answer only a POST that carries the anti-forgery token.
 */
using System.Linq;
using System.Web.Mvc;
using telnevo.Modules.oauthclientsso.Controllers;
using telnevo.Modules.oauthclientsso.Models;
using Xunit;

namespace telnevo.Modules.oauthclientsso.Tests
{
    public class ItemControllerTests : Host
    {
        [Fact]
        public void EditCreatesOneLoginButtonPerAppOnceAndDeleteRemovesOne()
        {
            Save(App("First", "First App"), App("second", "Second App"));

            // A second Edit must add no duplicates, so the same listing is checked after each
            // pass.
            for (int post = 0; post < 2; post++)
            {
                var result = Request("/Item/Edit", "", () => Controller(new ItemController()).Edit(new Item { ItemId = -1, ModuleId = 1 }));
                Assert.Equal("~/", ((RedirectResult)result).Url);
                Assert.Equal(new[] { "First App:first", "Second App:second" }, Index().Select(item => item.ItemName + ":" + item.ItemDescription));
            }

            // Delete takes only the page's form, posted with its anti-forgery token.
            string first = "itemId=" + Index()[0].ItemId;
            Assert.False(Invoke(new ItemController(), "Delete", "GET", first));
            Assert.Throws<HttpAntiForgeryException>(() => Invoke(new ItemController(), "Delete", "POST", first));
            // The rejected POST reached no delete, so both buttons are still listed.
            Assert.Equal(2, Index().Length);
            Assert.True(Invoke(new ItemController(), "Delete", "POST", first, token: true));
            Assert.Equal(new[] { "second" }, Index().Select(item => item.ItemDescription));
        }
    }
}
