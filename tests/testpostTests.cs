/*
 * Requests /testpost.aspx and expects status 200 and a page titled testpost.
 */
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    public class testpostTests
    {
        [Fact]
        public void PageOpens()
        {
            var page = Harness.Http("/testpost.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("<title>testpost</title>", page.Body);
        }
    }
}
