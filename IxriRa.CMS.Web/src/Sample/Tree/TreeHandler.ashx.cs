/*
 * Endpoint for a client tree of SampleTree folders. The "action" request value selects the work:
 * NEW, UPDATE and DEL change rows and reply {"success":true}. Any other value, including a missing
 * one, returns the child folders of "node" as a JSON array. Every failure is turned into
 * {"success":false}.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Script.Serialization;
using IxriRa.CMS.Kernel.DataAccess;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Web.Sample.Tree
{
    public class TreeHandler : IHttpHandler
    {
        #region IHttpHandler 成员

        public void ProcessRequest(HttpContext context)
        {
            // The reply is JSON text, although it is sent as text/plain.
            context.Response.ContentType = "text/plain";
            string act = context.Request["action"];
            try
            {
                switch (act)
                {
                    case "NEW":
                        var folderName = context.Request["text"];
                        // parentID is passed through as a string, and MySQL converts it when it
                        // stores ParentFolderID.
                        var parentID = context.Request["parentID"];
                        var insertPara = new[]
                        {
                            new MySqlParameter ("@FolderName",folderName),
                            new MySqlParameter ("@ParentFolderID",parentID)
                        };
                        // The new ID is fetched but not sent back, so the client only learns that
                        // the insert succeeded.
                        var newObj = SqlHelper.ExecuteScalar(
                            "Insert Into SampleTree (FolderName,ParentFolderID) Values(@FolderName,@ParentFolderID);SELECT LAST_INSERT_ID();",
                            false, insertPara);
                        context.Response.Write("{\"success\":true}");
                        break;
                    case "UPDATE":
                        var updateFolderID = context.Request["folderID"];
                        var updateFolderName = context.Request["text"];
                        var updatePara = new[]
                        {
                            new MySqlParameter ("@FolderName",updateFolderName),
                            new MySqlParameter ("@FolderID",updateFolderID)
                        };
                        SqlHelper.ExecuteNonQuery("Update SampleTree Set FolderName=@FolderName Where FolderID=@FolderID", false, updatePara);
                        context.Response.Write("{\"success\":true}");
                        break;
                    case "DEL":
                        var delFolderID = context.Request["folderID"];

                        // Deleting a folder also deletes its descendants. The stored procedure is
                        // given the table and column names and the starting ID, and it returns the
                        // collected IDs as a single scalar.
                        using (MySqlCommand myCmd = new MySqlCommand())
                        {
                            myCmd.CommandText = "GetAllChildIdent";
                            myCmd.CommandType = CommandType.StoredProcedure;
                            myCmd.Parameters.AddWithValue("@tableName", "sampletree");
                            myCmd.Parameters.AddWithValue("@identColName", "folderid");
                            myCmd.Parameters.AddWithValue("@parentIdentColName", "parentfolderid");
                            myCmd.Parameters.AddWithValue("@parentIdent", delFolderID);

                            // The scalar is treated as a comma-separated list, which is the form
                            // FIND_IN_SET below needs. For example, "5,8,9" deletes the rows with
                            // FolderID 5, 8 and 9 in one statement.
                            string ids = SqlHelper.ExecuteScalar(myCmd).ToString();

                            var deletePara = new[]
                            {
                                new MySqlParameter ("@Ids",ids)
                            };
                            SqlHelper.ExecuteNonQuery("Delete From SampleTree Where FIND_IN_SET(FolderID, @Ids) > 0", false, deletePara);
                        }


                        context.Response.Write("{\"success\":true}");
                        break;
                    default:
                        // node is the ID of the folder whose direct children are listed.
                        var nodeID = context.Request["node"];
                        var ret = new List<TreeNode>();
                        var nodePara = new[]
                        {
                            new MySqlParameter ("@ParentFolderID",nodeID)
                        };
                        using (
                            var dr =
                                SqlHelper.ExecuteReader(
                                    "Select *,(Select COUNT(*) From SampleTree Where ParentFolderID=T.FolderID) as Children From SampleTree T Where ParentFolderID=@ParentFolderID",
                                    false, nodePara))
                        {
                            while (dr.Read())
                            {
                                var tn = new TreeNode();
                                tn.id = dr["FolderID"].ToString();
                                tn.text = dr["FolderName"].ToString();
                                // Every folder is sent as a non-leaf and collapsed, so even an
                                // empty folder still shows as expandable.
                                tn.leaf = false;
                                tn.expanded = false;
                                // A node without children keeps an empty list and serializes as
                                // "children":[], meaning nothing is below it. A node with children
                                // gets null, so it carries no inline children and its children are
                                // fetched later with its own id as node.
                                if (int.Parse(dr["Children"].ToString()) > 0) tn.children = null;
                                ret.Add(tn);
                            }
                            var json = new JavaScriptSerializer();
                            context.Response.Write(json.Serialize(ret));
                        }
                        break;
                }
            }
            catch (Exception)
            {
                // Bad numbers, database errors and a null scalar from the procedure all end here
                // and give the same reply, with no detail about the cause.
                context.Response.Write("{\"success\":false}");
            }
        }

        public bool IsReusable
        {
            // Returning false means ASP.NET creates a new handler instance for each request.
            get { return false; }
        }

        #endregion

        /// <summary>
        /// The lowercase public field names become the JSON keys, because JavaScriptSerializer
        /// writes public fields under their own names.
        /// </summary>
        private class TreeNode
        {
            public List<TreeNode> children = new List<TreeNode>();
            public bool expanded;
            public string id;
            public bool leaf;
            public string text;
        }
    }
}
