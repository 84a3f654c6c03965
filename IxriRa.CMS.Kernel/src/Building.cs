/*
 * Builds a node's address or its concatenated ID from the building tree by walking parent links up
 * to the root, one query per level. GetPath does the walk and hands back the levels root-first.
 * The two public methods only format that list, so both always reflect the same set of levels.
 */
using System.Collections.Generic;
using IxriRa.CMS.Kernel.DataAccess;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Kernel.Common
{
    /// <summary>
    /// 物件樹 (system_building_tree) 的地址：由樹根下第一層到該節點的名稱組成。
    /// </summary>
    public static class Building
    {
        /// <summary>
        /// 地址文字，例如「1 棟 5 樓 3 號」。withLevelText 為 true 時每層加上 system_id_rule 的階層文字
        /// (文字為 CMSResource 的 Of 時放在名稱前，否則放在名稱後)，各層以 separator 連接。
        /// </summary>
        public static string getHouseAddr(string ident, bool withLevelText, string separator)
        {
            List<string> parts = new List<string>();
            foreach (string[] node in GetPath(ident))
            {
                // Each path entry is {Name, Text}. When withLevelText is true, the resource is
                // looked up again for every level, and it decides only whether the level text goes
                // before or after the name.
                if (!withLevelText)
                    parts.Add(node[0]);
                else if (node[1] == System.Web.HttpContext.GetGlobalResourceObject("CMSResource", "Of").ToString())
                    parts.Add(node[1] + " " + node[0]);
                else
                    parts.Add(node[0] + " " + node[1]);
            }
            // An ident with no row, or the root itself, gives an empty path and so an empty
            // result.
            return string.Join(separator, parts);
        }

        /// <summary>
        /// 設備 ID：各層名稱依序相連，例如 01、05、03 得 010503。
        /// </summary>
        public static string getHouseAddrID(string ident)
        {
            string id = "";
            foreach (string[] node in GetPath(ident))
                id += node[0];
            return id;
        }

        /// <summary>
        /// 由樹根下第一層到 ident 的 (名稱, 階層文字)；樹根 (Ident=ParentIdent) 不包含在內。
        /// </summary>
        private static List<string[]> GetPath(string ident)
        {
            List<string[]> path = new List<string[]>();
            string current = ident;
            while (true)
            {
                // Disposing the reader closes its connection before the next pass queries the
                // parent, so the walk holds at most one connection at a time.
                using (MySqlDataReader reader = SqlHelper.ExecuteReader("Select A.Name,A.ParentIdent,A.Ident,B.Text From system_building_tree A Left Join system_id_rule B On A.Level=B.Level Where A.Ident=@Ident", false,
                    new MySqlParameter("@Ident", current)))
                {
                    // The root is the row that is its own parent, and the walk stops there without
                    // adding it.
                    if (!reader.Read() || reader["Ident"].ToString() == reader["ParentIdent"].ToString())
                        return path;
                    // Inserting at the front keeps the path root-first: C under B under root A
                    // gives [C], then [B, C], then the walk stops at A.
                    path.Insert(0, new[] { reader["Name"].ToString(), reader["Text"].ToString() });
                    current = reader["ParentIdent"].ToString();
                }
            }
        }
    }
}
