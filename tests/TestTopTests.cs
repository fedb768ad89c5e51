/*
 * Requests /testtop.aspx and expects status 200 and a page titled testtop.
 */
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    public class TestTopTests
    {
        [Fact]
        public void PageOpens()
        {
            var page = Harness.Http("/testtop.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("<title>testtop</title>", page.Body);
        }
    }
}
