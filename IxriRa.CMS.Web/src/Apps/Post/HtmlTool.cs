/*
 * Converts an HTML fragment to plain text with HtmlAgilityPack, treating a null input as an empty
 * document.
 */
using System.Web;

namespace IxriRa.CMS.Web.Apps.Post
{
    public static class HtmlTool
    {
        /// <summary>
        /// HTML 轉純文字：去除 script/style，保留文字內容與換行。
        /// </summary>
        public static string ToPlainText(string html)
        {
            HtmlAgilityPack.HtmlDocument document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html ?? "");
            // SelectNodes returns null when nothing matches, hence the empty collection.
            foreach (var node in document.DocumentNode.SelectNodes("//script|//style") ?? new HtmlAgilityPack.HtmlNodeCollection(null))
                node.Remove();
            // A newline text node after each br, p or div gives InnerText its line breaks:
            // <p>a</p><p>b</p> becomes "a\nb\n", which is trimmed to "a\nb".
            foreach (var node in document.DocumentNode.SelectNodes("//br|//p|//div") ?? new HtmlAgilityPack.HtmlNodeCollection(null))
                node.ParentNode.InsertAfter(document.CreateTextNode("\n"), node);
            // InnerText keeps entities encoded, so &amp; is decoded to & here.
            return HttpUtility.HtmlDecode(document.DocumentNode.InnerText).Trim();
        }
    }
}
