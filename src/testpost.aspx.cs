using Bralera.Core;
using Bralera.Data;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Bralera.Web.WebAPI
{
    public partial class testpost : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            IDbContext dbc = Db.Context();
        }
    }
}
