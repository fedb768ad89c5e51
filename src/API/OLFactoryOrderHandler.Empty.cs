namespace Bralera.Web.WebAPI.API
{
    public partial class OLFactoryOrderHandler : OLBaseHandler
    {
    }
}
