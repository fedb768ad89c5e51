/*
 * Lets an operator view and replace the MessageWhiteSheet value stored in the master site
 * settings. The page loads the value into a text box on first display and saves the edited text
 * when the button is clicked.
 */
using System;
using Bralera.Core;

namespace Bralera.Web.WebAPI
{
    public partial class ConfigWhiteMessge : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Page_Load runs before Button1_Click, so without this check a postback would
            // overwrite the edited text before it is saved.
            if (!IsPostBack)
            {
                SiteSettings settings = SettingsManager.GetMasterSettings(false);
                this.MessageWhiteSheet.Text = settings.MessageWhiteSheet;
            }
        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            string whiteSheetStr = this.MessageWhiteSheet.Text;
            SiteSettings settings = SettingsManager.GetMasterSettings(false);
            settings.MessageWhiteSheet = whiteSheetStr;
            SettingsManager.Save(settings);
            Response.Write("<script>alert('修改成功')</script>");
        }
    }
}
