/*
 * Declares a public class with no members beyond an empty public constructor.
 */
namespace Bralera.Web.Webapi
{
    public class TestTop
    {
        public TestTop()
        {
        }
    }
}
