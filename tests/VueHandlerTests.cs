/*
 * Tests that VueHandler's GetMenyList builds the admin front end's route tree from sys_menu. Menus
 * nest by ParentCode three levels deep, and the disabled menu is left out.
 */
using System.Linq;
using Bralera.Web.WebAPI.VueAPI;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class VueHandlerTests
    {
        [Fact]
        public void AdminFrontEndLoadsItsMenu()
        {
            Harness.Clear("sys_menu");
            // M1 has an empty parent and is top level; M2 has a NULL parent and IsEnable 0.
            Harness.Exec("insert into sys_menu (MenuCode, ParentCode, MenuName, Url, IsEnable) values " +
                "('M1', '', 'Orders', '/sms/order', 1), ('M11', 'M1', 'List', '/sms/order/list', 1), " +
                "('M111', 'M11', 'Detail', '/sms/order/detail', 1), ('M2', NULL, 'Off', '/off', 0)");
            var data = Harness.Get(new VueHandler(), "api=GetMenyList").Json["data"];
            var orders = data.Single(m => (string)m["meta"]["title"] == "Orders");
            // The route name here is the last segment of the Url /sms/order.
            Assert.Equal("order", (string)orders["name"]);
            var list = orders["children"].Single();
            Assert.Equal("List", (string)list["meta"]["title"]);
            Assert.Equal("Detail", (string)list["children"].Single()["meta"]["title"]);
            Assert.DoesNotContain(data, m => (string)m["meta"]["title"] == "Off");
        }
    }
}
