/*
 * Serves mail settings in two actions. GetAddrList lists the leaf building nodes under a tree node
 * along with their stored OL, RL and PK values. SaveUserMailInfo stores those three values for a
 * user and forwards them to a service on a background thread. The list is written as a hand-built
 * object string with unquoted keys and single-quoted values. A missing action writes nothing, and
 * an unknown one returns with an empty response.
 */
namespace IxriRa.CMS.Web.Apps.MailSystem
{
    using IxriRa.CMS.Kernel.Common;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Web.Common.Base;
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading;
    using System.Web;

    public class Handler : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            List<string> items;
            string action = context.Request["action"];
            if (action != null)
            {
                // Every action other than GetAddrList ends at the return below, so only
                // GetAddrList reaches the listing code.
                if (action != "GetAddrList")
                {
                    if (action == "SaveUserMailInfo")
                    {
                        UserMailInfo mailInfo = new UserMailInfo();
                        mailInfo.UserID = context.Request["UserID"];
                        mailInfo.OL = context.Request["OL"];
                        mailInfo.RL = context.Request["RL"];
                        mailInfo.PK = context.Request["PK"];
                        try
                        {
                            // The insert is tried first, and if it throws for any reason the same
                            // values are written with an update, so saving again for a UserID
                            // changes its row instead of failing.
                            SqlHelper.ExecuteNonQuery("Insert Into user_mail Values(@UserID,@OL,@RL,@PK)", false, new MySqlParameter[] { new MySqlParameter("@UserID", mailInfo.UserID), new MySqlParameter("@OL", mailInfo.OL), new MySqlParameter("@RL", mailInfo.RL), new MySqlParameter("@PK", mailInfo.PK) });
                        }
                        catch (Exception)
                        {
                            SqlHelper.ExecuteNonQuery("Update user_mail Set OL=@OL,RL=@RL,PK=@PK Where UserID=@UserID", false, new MySqlParameter[] { new MySqlParameter("@UserID", mailInfo.UserID), new MySqlParameter("@OL", mailInfo.OL), new MySqlParameter("@RL", mailInfo.RL), new MySqlParameter("@PK", mailInfo.PK) });
                        }
                        // The service call runs on its own thread so the response does not wait
                        // for it; SendToService swallows its own exceptions.
                        new Thread(new ThreadStart(mailInfo.SendToService)).Start();
                    }
                    return;
                }
                try
                {
                    string childIdents;
                    string whereValue = context.Request["whereValue"];
                    string sql = "";
                    // A whereValue of -1 skips the child lookup, and the query text stays empty.
                    if (whereValue != "-1")
                    {
                        using (MySqlCommand command = new MySqlCommand())
                        {
                            command.CommandText = "GetAllChildIdent";
                            command.CommandType = CommandType.StoredProcedure;
                            command.Parameters.AddWithValue("@tableName", "system_building_tree");
                            command.Parameters.AddWithValue("@identColName", "Ident");
                            command.Parameters.AddWithValue("@parentIdentColName", "ParentIdent");
                            command.Parameters.AddWithValue("@parentIdent", whereValue);
                            // The scalar result is placed directly between the IN parentheses, so
                            // it must be a comma-separated list of idents.
                            childIdents = (SqlHelper.ExecuteScalar(command, false)).ToString();
                            sql = "Select A.*,B.Text From system_building_tree A,system_id_rule B Where A.Level=B.Level And A.Ident IN (" + childIdents + ") AND A.IsLeaf=1";
                        }
                    }
                    items = new List<string>();
                    using (MySqlDataReader reader = SqlHelper.ExecuteReader(sql, false, new MySqlParameter[0]))
                    {
                        while (reader.Read())
                        {
                            string addr = Building.getHouseAddr(reader["Ident"].ToString(), true, " ");
                            string deviceId = Building.getHouseAddrID(reader["Ident"].ToString());
                            int ol = 0;
                            int rl = 0;
                            int pk = 0;
                            // The mail row is looked up by the house address ID, not by Ident, and
                            // a node with no row keeps 0 for all three values.
                            using (MySqlDataReader mailReader = SqlHelper.ExecuteReader("Select * From user_mail Where UserId=@UserId", false, new MySqlParameter[] { new MySqlParameter("@UserId", deviceId) }))
                            {
                                if (mailReader.Read())
                                {
                                    ol = int.Parse(mailReader["OL"].ToString());
                                    rl = int.Parse(mailReader["RL"].ToString());
                                    pk = int.Parse(mailReader["PK"].ToString());
                                }
                            }
                            // Example: Ident 5 with ID A1, OL 1, RL 0 and PK 2 gives
                            // {Ident:'5',device_id:'A1',name:'',addr:'…',ol:1,rl:0,pk:2}, and name
                            // is always empty.
                            items.Add(string.Concat(new object[] { "{Ident:'", reader["Ident"], "',device_id:'", deviceId, "',name:'',addr:'", addr, "',ol:", ol, ",rl:", rl, ",pk:", pk, "}" }));
                        }
                    }
                    context.Response.Write("{items:[" + string.Join(",", items) + "]}");
                }
                catch (Exception)
                {
                    // Any failure in the lookup, query or parsing returns an empty list instead of
                    // a partial one, because items are written only after the loop ends.
                    context.Response.Write("{items:[]}");
                }
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        private sealed class UserMailInfo
        {
            public string UserID;
            public string OL;
            public string RL;
            public string PK;

            internal void SendToService()
            {
                try
                {
                    // Fields are joined with @, and the user ID is padded on the right with zeros
                    // to eight characters, so 123 becomes 12300000 and a longer ID is sent
                    // unchanged.
                    Tools.SendCommandToService("userMailInfo@" + UserID.PadRight(8, '0') + "@" + OL + "@" + RL + "@" + PK, 0);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
