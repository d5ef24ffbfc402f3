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
