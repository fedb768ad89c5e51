namespace Bralera.Web.WebAPI
{
    public partial class ConfigWhiteMessge
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm ff;

        protected global::System.Web.UI.WebControls.TextBox MessageWhiteSheet;

        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
