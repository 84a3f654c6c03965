using System;
using System.Collections.Generic;
using System.Web;
using MySql.Data.MySqlClient;
using System.Data;
using IxriRa.CMS.Kernel;
using DataAccess = IxriRa.CMS.Kernel.DataAccess.SqlHelper;
using IxriRa.CMS.Web.Common.Base;
using System.Web.Script.Serialization;
using IxriRa.CMS.Web.Common.Share.Objects;
using System.Web.Configuration;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Apps
{
    public class Handler : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            String action = context.Request["action"];
            String tableName = "system_apps";
            // Only the exact value "1" switches to the IOT table; any other value or a missing
            // setting keeps system_apps. Both tables must have the same columns for every query
            // below.
            if (WebConfigurationManager.AppSettings["IOTMenu"] == "1")
            {
                tableName = "system_IOT_apps";
            }
            try
            {
                switch (action)
                {
                    case "GetTree":
                        String node = context.Request["node"];

                        List<TreeNode> nodeList = new List<TreeNode>();

                        // The Children subquery counts the direct children of each row.
                        // Ident<>ParentIdent stops the root row from being listed as its own child
                        // when node is the root's Ident. Rows come back in the order of Sort,
                        // which SortData writes.
                        using (MySqlDataReader dr = DataAccess.ExecuteReader("Select *,(Select COUNT(*) From " + tableName + " Where ParentIdent=M.Ident) as Children From " + tableName + " M Where ParentIdent=@ParentIdent And Ident<>ParentIdent Order By Sort", false, new MySqlParameter("@ParentIdent", node)))
                        {
                            while (dr.Read())
                            {
                                TreeNode tn = new TreeNode();
                                tn.id = dr["Ident"].ToString();
                                tn.realId = dr["Id"].ToString();
                                tn.text = dr["Name"].ToString();
                                // A row is a leaf when IsFolder is 0. A non-numeric value makes
                                // int.Parse throw, and the catch below reports that as a failure.
                                tn.leaf = int.Parse(dr["isFolder"].ToString()) == 0;
                                tn.url = dr["URL"].ToString();
                                tn.icon = dr["IconPath"].ToString();
                                tn.expanded = false;

                                // children is set only for rows that have at least one child; rows
                                // without children keep whatever TreeNode gives them.
                                if (int.Parse(dr["Children"].ToString()) > 0) tn.children = null;

                                nodeList.Add(tn);
                            }
                        }

                        JavaScriptSerializer serializer = new JavaScriptSerializer();

                        context.Response.Write(serializer.Serialize(nodeList));


                        break;
                    case "GetData":
                        String getIdent = context.Request["ident"];

                        using (MySqlDataReader dr = DataAccess.ExecuteReader("Select * From " + tableName + " Where Ident=@Ident", false, new MySqlParameter("@Ident", getIdent)))
                        {
                            // When no row matches the ident, this branch writes nothing, so the
                            // client gets an empty response rather than success:false.
                            if (dr.Read())
                            {
                                JavaScriptSerializer dataSerializer = new JavaScriptSerializer();
                                context.Response.Write(dataSerializer.Serialize(new
                                {
                                    success = true,
                                    data = new
                                    {
                                        parentId = dr["ParentIdent"].ToString(),
                                        ident = dr["Ident"].ToString(),
                                        isFolder = dr["IsFolder"].ToString(),
                                        name = dr["Name"].ToString(),
                                        id = dr["Id"].ToString(),
                                        icon = dr["IconPath"].ToString(),
                                        url = dr["URL"].ToString()
                                    }
                                }));
                            }
                        }

                        break;
                    case "SaveData":
                        String ident = context.Request["ident"];
                        String parentId = context.Request["parentId"];
                        String name = context.Request["name"];
                        String id = context.Request["id"];
                        String isFolder = context.Request["isFolder"];
                        String icon = context.Request["icon"];
                        String url = context.Request["url"];

                        // An empty ident means a new row. A missing ident parameter is null rather
                        // than "", so it takes the update branch instead.
                        if (ident == "")
                        {
                            MySqlParameter[] parms = new MySqlParameter[] { 
                                new MySqlParameter("@Id",id),
                                new MySqlParameter("@Name",name),
                                new MySqlParameter("@IconPath",icon),                                
                                new MySqlParameter("@ParentIdent",parentId),
                                new MySqlParameter("@IsFolder",isFolder),
                                new MySqlParameter("@URL",url),
                                new MySqlParameter("@EditorID",CurrentSession.UserID),
                                new MySqlParameter("@EditorName",CurrentSession.UserName)
                            };

                            // The INSERT and SELECT LAST_INSERT_ID() run as one batch, so the
                            // scalar returned is the Ident just generated for this row.
                            Object newIdent = DataAccess.ExecuteScalar("Insert Into " + tableName + " (Id,Name,IconPath,ParentIdent,IsFolder,URL,EditorID,EditorName) Values(@Id,@Name,@IconPath,@ParentIdent,@IsFolder,@URL,@EditorID,@EditorName);SELECT LAST_INSERT_ID()", false, parms);

                            // When no Id is supplied, the new row's Id is set to its own Ident in
                            // text form; for example, a generated Ident of 42 gives Id '42'.
                            if (id == "")
                            {
                                DataAccess.ExecuteNonQuery("Update " + tableName + " Set Id='" + newIdent + "' Where Ident=" + newIdent, false);
                            }

                            context.Response.Write("{\"success\":true}");
                        }
                        else
                        {
                            // Updates leave ParentIdent and IsFolder unchanged, so those two
                            // values stay as they were set at insert time. EditDateTime is stamped
                            // by now() in the SQL statement.
                            MySqlParameter[] parms = new MySqlParameter[] { 
                                new MySqlParameter("@Id",id),
                                new MySqlParameter("@Name",name),
                                new MySqlParameter("@IconPath",icon),                                
                                new MySqlParameter("@URL",url),
                                new MySqlParameter("@EditorID",CurrentSession.UserID),
                                new MySqlParameter("@EditorName",CurrentSession.UserName),                                
                                new MySqlParameter("@Ident",ident)
                            };

                            DataAccess.ExecuteNonQuery("Update " + tableName + " Set Id=@Id,Name=@Name,IconPath=@IconPath,URL=@URL,EditorID=@EditorID,EditorName=@EditorName,EditDateTime=now() Where Ident=@Ident;", false, parms);

                            context.Response.Write("{\"success\":true}");
                        }

                        break;
                    case "DelData":

                        String delIdent = context.Request["ident"];

                        // The stored procedure GetAllChildIdent receives the table name, both
                        // column names and the starting Ident. Its scalar result is placed
                        // unchanged inside IN (...), so it must be a comma-separated list of
                        // Idents.
                        using (MySqlCommand cmd = new MySqlCommand())
                        {
                            cmd.CommandText = "GetAllChildIdent";
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@tableName", tableName);
                            cmd.Parameters.AddWithValue("@identColName", "Ident");
                            cmd.Parameters.AddWithValue("@parentIdentColName", "ParentIdent");
                            cmd.Parameters.AddWithValue("@parentIdent", delIdent);

                            String result = DataAccess.ExecuteScalar(cmd, false).ToString();
                            DataAccess.ExecuteNonQuery("Delete From " + tableName + " Where Ident IN (" + result + ")", false);

                        }

                        context.Response.Write("{\"success\":true}");

                        break;
                    case "SortData":
                        String list = context.Request["list"];

                        // Positions are numbered from 1 in the order of the list; for example,
                        // "7,3,9" gives Ident 7 Sort 1, Ident 3 Sort 2 and Ident 9 Sort 3. Rows
                        // that are not in the list keep their old Sort value.
                        Int32 sort = 1;

                        // If the list parameter is missing, Split is called on null and throws,
                        // and the catch below reports the failure.
                        String[] identStringList = list.Split(',');

                        for (int i = 0; i < identStringList.Length; i++)
                        {
                            String identString = identStringList[i];

                            DataAccess.ExecuteNonQuery("Update " + tableName + " Set Sort=" + sort + " Where Ident=@Ident", false, new MySqlParameter("@Ident", identString));

                            sort = sort + 1;
                        }

                        context.Response.Write("{\"success\":true}");


                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception message is encoded so that quotes or backslashes inside it cannot
                // break the JSON string.
                context.Response.Write("{ \"success\": false, \"msg\":\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"}");
            }
        }

    }
}
