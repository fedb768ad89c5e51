/*
 * Requests /TestNet.aspx and expects status 200 and a page titled TestNet.
 */
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    public class TestNetTests
    {
        [Fact]
        public void PageOpens()
        {
            var page = Harness.Http("/TestNet.aspx");
            Assert.Equal(200, page.Status);
            Assert.Contains("<title>TestNet</title>", page.Body);
        }
    }
}
