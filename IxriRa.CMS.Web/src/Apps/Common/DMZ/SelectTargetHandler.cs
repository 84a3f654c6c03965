/*
 * Feeds a lazily expanded building tree. When action is GetStructureTree, it returns the direct
 * children of the requested node as a JSON array of TreeCheckBoxNode. Each child is labelled with
 * its name and the caption for its level, which is read from system_id_rule. Any other action
 * value, or a missing one, writes no response body.
 */
namespace IxriRa.CMS.Web.Apps.Common.DMZ
{
    using System;
    using System.Collections.Generic;
    using IxriRa.CMS.Web.Common.Base;
    using MySql.Data.MySqlClient;
    using System.Web;
    using IxriRa.CMS.Kernel.DataAccess;
    using IxriRa.CMS.Kernel.Common;
    using System.Web.Script.Serialization;
    using IxriRa.CMS.Web.Common.Share.Objects;

    public class SelectTargetHandler : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            String action = context.Request["action"];



            switch (action)
            {
                case "GetStructureTree":
                    {
                        // node holds the Ident of the node being expanded. It reaches the query
                        // only as the @ParentIdent parameter.
                        string pid = context.Request["node"];
                        List<TreeCheckBoxNode> tree = new List<TreeCheckBoxNode>();

                        //Table Name
                        String tableName = "system_building_tree";

                        /*取出子鍵節點*/
                        string sql = "Select *,(Select COUNT(*) From " + tableName + " Where ParentIdent=M.Ident) as Children " +
                                    "From " + tableName + " M Where ParentIdent=@ParentIdent And Ident<>ParentIdent Order By Name";

                        // The subquery counts each row's own children into a Children column.
                        // Ident<>ParentIdent excludes a row whose parent is itself, so asking for
                        // that root returns its children without the root again. Siblings come
                        // back ordered by Name.
                        using (MySqlDataReader mr = SqlHelper.ExecuteReader(sql, false
                            , new MySqlParameter("@ParentIdent", pid)))
                        {
                            while (mr.Read())
                            {
                                //每個節點的階層名稱
                                object objlevel = SqlHelper.ExecuteScalar("Select Text From system_id_rule Where Level=@Level", false
                                    , new MySqlParameter("@Level", mr["Level"]));
                                string str_level = "";
                                // The level caption decides the word order. If the caption equals
                                // the CMSResource "Of" string, it goes before the name; otherwise
                                // it goes after, so name A with caption C gives "A C". A null
                                // scalar result converts to "" for the comparison and adds nothing
                                // when concatenated. This lookup runs once for every child row.
                                if (Convert.ToString(objlevel) == System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "Of").ToString())
                                {
                                    str_level = objlevel + " " + mr["Name"];
                                }
                                else
                                {
                                    str_level = mr["Name"] + " " + objlevel;
                                }
                                // id carries the Ident that the client sends back when it expands
                                // this node; realId carries the name. Every node starts unchecked,
                                // collapsed and marked non-leaf, including nodes that have no
                                // children.
                                TreeCheckBoxNode node = new TreeCheckBoxNode()
                                {
                                    id = mr["Ident"].ToString(),
                                    realId = mr["Name"].ToString(),
                                    text = str_level,
                                    leaf = false,
                                    url = "",
                                    icon = "",
                                    @checked = false,
                                    expanded = false
                                };

                                // Only nodes with a positive Children count get children set to
                                // null explicitly. Other nodes keep whatever default
                                // TreeCheckBoxNode gives.
                                if (int.Parse(mr["Children"].ToString()) > 0)//Folder
                                    node.children = null;

                                tree.Add(node);
                            }
                        }
                        // The list is written as a bare JSON array with no success wrapper. An
                        // empty result gives [].
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        context.Response.Write(jss.Serialize(tree));
                    }
                    break;
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
