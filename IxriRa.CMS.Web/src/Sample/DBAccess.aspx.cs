/*
 * Sample page that opens and disposes a kernel connection, then writes the ID column of every
 * Table1 row straight into the response.
 */
using System;
using MySql.Data.MySqlClient;
using IxriRa.CMS.Kernel.DataAccess;

namespace IxriRa.CMS.Web.Sample
{
    public partial class DBAccess : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            using (Utility cnnUtility = new Utility())
            {
                var _Connection = cnnUtility.GetConnection();
            }

            // The reader is disposed by the using block even if writing a row throws.
            using (var dr = SqlHelper.ExecuteReader("Select * From Table1"))
            {
                while (dr.Read())
                {
                    Response.Write(dr["ID"].ToString());
                }
            }
        }
    }
}
