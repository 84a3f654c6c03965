/*
 * Serves the group administration screens through one handler that switches on the action
 * parameter: listing groups as tree nodes, building a group's checkbox tree of menu apps, saving
 * or deleting a group, and saving its permissions. Replies are JSON written straight to the
 * response, and any exception becomes a success-false object carrying the message. A group's
 * Permission column holds either @ALL or a comma-separated list of app Idents; SavePermission
 * writes it and GetTree reads it back to set the checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Data;

using MySql.Data.MySqlClient;
using IxriRa.CMS.Kernel;
using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Web.Common.Base;
using IxriRa.CMS.Kernel.DataAccess;

using IxriRa.CMS.Web.Common.Share.Objects;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Group
{
    public class Handler : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            // An unknown or missing action matches no case, and the response stays empty.
            string action = context.Request["action"];

            try
            {
                switch (action)
                {
                    case "GetTree":
                        {
                            string node = context.Request["node"];
                            string groupIdent = context.Request["groupIdent"];
                            string tableName = "system_apps";
                            // IOTMenu=1 switches the permission tree to the IoT menu table. Any
                            // other value, or none, keeps system_apps.
                            if (WebConfigurationManager.AppSettings["IOTMenu"] == "1")
                                tableName = "system_IOT_apps";
                            // Without groupIdent nothing is written.
                            if (!String.IsNullOrEmpty(groupIdent))
                            {
                                // The whole menu, minus the root row that is its own parent, is
                                // loaded once so BuildTree can recurse in memory. Making Ident the
                                // key throws if Idents repeat.
                                DataTable allTree = SqlHelper.ExecuteDataTable("Select * From " + tableName + " Where Ident<>ParentIdent Order By ParentIdent,Sort", false);
                                allTree.PrimaryKey = new DataColumn[] { allTree.Columns["Ident"] };

                                // A missing group or a null Permission becomes an empty string,
                                // which matches no app, so every box is unchecked.
                                string permissionString = Convert.ToString( SqlHelper.ExecuteScalar("Select Permission From system_group Where Ident=@Ident", false, new MySqlParameter("@Ident", groupIdent)) );
                                bool allPermission = (permissionString == "@ALL");

                                List<string> permission = new List<string>();
                                if (!allPermission)
                                {
                                    // Entries must equal an app Ident exactly: "3,7" gives [3, 7],
                                    // but a space after the comma would keep 7 from matching.
                                    permission = new List<string>(permissionString.Split(','));
                                }

                                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                // node is the Ident whose children are sent, and all lower levels
                                // are built into the same reply.
                                context.Response.Write (serializer.Serialize(BuildTree(node, allTree, allPermission, permission)));

                            }

                            break;
                        }
                    case "GetTreeGroup":
                        {
                            List<TreeNode> nodes = new List<TreeNode>();

                            using (MySqlDataReader reader = SqlHelper.ExecuteReader("Select * From system_group", false))
                            {
                                while (reader.Read())
                                {

                                    // url carries the group's member count, from one extra query
                                    // per group. leaf false lets each group show as a folder.
                                    TreeNode groupNode = new TreeNode() { id = reader["Ident"].ToString(), realId = reader["Id"].ToString(), text = reader["Name"].ToString(), leaf = false, url = SqlHelper.ExecuteScalar("Select Count(*) From system_user_group Where GroupIdent=" + reader["Ident"], false).ToString(), icon = "/Common/DMZ/Images/16x16/group.png", expanded = false };
                                   
                                    nodes.Add(groupNode);
                                }

                                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                context.Response.Write(serializer.Serialize(nodes));
                            }
                            break;
                        }
                    case "SaveData":
                        {
                            string name = context.Request["name"];
                            string id = context.Request["id"];
                            string ident = context.Request["ident"];

                            // An empty ident creates the group, and any other value updates the
                            // row with that Ident.
                            if (ident == "")
                            {
                                SqlHelper.ExecuteNonQuery("Insert Into system_group (Id,Name,EditorID,EditorName) Values(@Id,@Name,@EditorID,@EditorName);", false,
                                    new MySqlParameter("@Id", id),
                                    new MySqlParameter("@Name", name),
                                    new MySqlParameter("@EditorID", CurrentSession.UserID),
                                    new MySqlParameter("@EditorName", CurrentSession.UserName));
                            }
                            else
                            {
                                // Id is written only on insert, so a group's Id never changes
                                // through this handler.
                                SqlHelper.ExecuteNonQuery("Update system_group Set Name=@Name,EditorID=@EditorID,EditorName=@EditorName,EditDateTime=now() Where Ident=@Ident", false,
                                    new MySqlParameter("@Name", name),
                                    new MySqlParameter("@EditorID", CurrentSession.UserID),
                                    new MySqlParameter("@EditorName", CurrentSession.UserName),
                                    new MySqlParameter("@Ident", ident));
                            }

                            context.Response.Write("{\"success\":true}");

                            break;
                        }
                        
                    case "DelData":
                        {
                            string ident = context.Request["Ident"];
                            
                            // An Ident that matches nothing deletes no rows and still reports
                            // success.
                            SqlHelper.ExecuteNonQuery("Delete From system_group Where Ident=@Ident",false,new MySqlParameter("@Ident",ident));

                            context.Response.Write("{\"success\":true}");

                            break;
                        }
                        
                    case "SavePermission":
                        {
                            string groupIdent = context.Request["groupIdent"];
                            // list is stored as sent, and GetTree later reads it as
                            // comma-separated Idents or @ALL.
                            string permission = context.Request["list"];

                            SqlHelper.ExecuteNonQuery("Update system_group Set Permission=@Permission,EditorID=@EditorID,EditorName=@EditorName,EditDateTime=now() Where Ident=@Ident", false,
                                    new MySqlParameter("@Permission", permission),
                                    new MySqlParameter("@EditorID", CurrentSession.UserID),
                                    new MySqlParameter("@EditorName", CurrentSession.UserName),
                                    new MySqlParameter("@Ident", groupIdent));

                            context.Response.Write("{\"success\":true}");

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // JavaScriptStringEncode escapes quotes and backslashes so the message stays a
                // valid JSON string.
                context.Response.Write("{ \"success\": false, \"msg\":\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"}");
            }
        }

        /// <summary>
        /// Returns the children of ident as checkbox nodes and recurses into every child that has
        /// children of its own, so the result is as deep as the tree. Example: with A and B under
        /// root R and C under A, BuildTree(R) gives A holding C, then B with no children.
        /// </summary>
        private List<TreeCheckBoxNode> BuildTree(string ident, DataTable allTree,bool allPermission,List<string> permission)
        {
            List<TreeCheckBoxNode> nodes = new List<TreeCheckBoxNode>();

            foreach (DataRow row in allTree.Select("ParentIdent='" + ident + "'"))
            {

                // @ALL checks every node. Otherwise a node is checked only if its own Ident is
                // listed, so a folder's state does not follow its children.
                bool checkNode = allPermission;
                if (!allPermission)
                    if (permission.IndexOf(row["Ident"].ToString()) != -1)
                        checkNode = true;

                System.Diagnostics.Debug.Print(row["Name"].ToString());

                // isFolder 0 marks a leaf, and a non-numeric value throws, reaching the catch in
                // ProcessRequest. expanded true shows the tree fully open.
                TreeCheckBoxNode node = new TreeCheckBoxNode() { 
                    id = row["Ident"].ToString(),
                    realId = row["Id"].ToString(),
                    text = row["Name"].ToString(),
                    leaf = (int.Parse(row["isFolder"].ToString()) == 0),
                    url = row["URL"].ToString(),
                    icon = row["IconPath"].ToString(),
                    expanded = true,
                    @checked = checkNode };

                // Childless nodes keep the empty list that TreeCheckBoxNode starts with.
                int childCount = allTree.Select("ParentIdent='" + row["Ident"] + "'").Count();

                if (childCount > 0)
                    node.children = BuildTree(row["Ident"].ToString(), allTree, allPermission, permission);

               

                nodes.Add(node);

            }
            
            return nodes;

        }
        
    }
}
