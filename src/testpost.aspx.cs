/*
 * On load, obtains a database context from Db.Context() and does nothing further with it.
 */
using Bralera.Core;
using Bralera.Data;
using System;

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
