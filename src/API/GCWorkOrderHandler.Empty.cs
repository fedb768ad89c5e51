namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {
    }
}
