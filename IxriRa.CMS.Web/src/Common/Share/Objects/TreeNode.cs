/*
 * Public-field classes that JavaScriptSerializer turns into Ext JS tree nodes, with the lower-case
 * field names becoming the JSON keys.
 */
using System.Collections.Generic;

namespace IxriRa.CMS.Web.Common.Share.Objects
{
    /// <summary>
    /// Ext JS 樹狀節點。children 為 null 時由用戶端再載入子節點，空清單表示沒有子節點。
    /// </summary>
    public class TreeNode
    {
        public string id;
        public string realId;
        public string text;
        public bool leaf;
        public string url;
        public string icon;
        public bool expanded;
        /// <summary>
        /// Starts empty, so a node serializes with an empty children array unless the list is
        /// filled or set to null.
        /// </summary>
        public List<TreeNode> children = new List<TreeNode>();
    }

    /// <summary>
    /// 有核取方塊的 Ext JS 樹狀節點。
    /// </summary>
    public class TreeCheckBoxNode
    {
        public string id;
        public string realId;
        public string text;
        public bool leaf;
        public string url;
        public string icon;
        public bool expanded;
        /// <summary>
        /// The @ escapes the C# keyword so the JSON key is checked, the property Ext JS reads for
        /// the box state.
        /// </summary>
        public bool @checked;
        public List<TreeCheckBoxNode> children = new List<TreeCheckBoxNode>();
    }
}
