namespace Bralera.Web.WebAPI
{
    public partial class testpost
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
