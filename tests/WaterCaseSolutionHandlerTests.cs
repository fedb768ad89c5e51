/*
 * Checks that WaterCaseSolutionHandler answers 501 "Not Implemented!" to four apis, by GET and by
 * POST, with and without a token, and writes no water solution.
 */
using Bralera.Web.WebAPI.API;
using Xunit;

namespace Bralera.Web.WebAPI.Tests
{
    [Collection("db")]
    public class WaterCaseSolutionHandlerTests
    {
        // The handler overrides none of the base handler's dispatch methods: every api answers 501.
        [Fact]
        public void EveryCallAnswersNotImplemented()
        {
            // The token is used by two of the calls, which shows that a signed-in call is refused
            // the same way.
            var token = Harness.SignIn("W100", "ORG01");
            foreach (var answer in new[]
            {
                Harness.Get(new WaterCaseSolutionHandler(), "api=GetProductType"),
                Harness.Post(new WaterCaseSolutionHandler(), "api=GetWaterDevice", "DealCraft=01"),
                Harness.Get(new WaterCaseSolutionHandler(), "api=GetMyWaterSolutions&token=" + token),
                Harness.Post(new WaterCaseSolutionHandler(), "api=CreateWaterSolutionsNew&token=" + token, "Company=A"),
            })
            {
                Assert.Equal(501, answer.Status);
                Assert.Equal("Not Implemented!", (string)answer.Json["msg"]);
            }
            Assert.Equal(0, Harness.Scalar<int>("select count(*) from sys_WaterSolution"));
        }
    }
}
