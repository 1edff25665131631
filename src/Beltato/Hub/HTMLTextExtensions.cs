using System.Net;

namespace Beltato.Hub
{
    /// <summary>
    /// Turns the HTML of the server's feature descriptions into TextMeshPro rich text.
    /// </summary>
    public static class HTMLTextExtensions
    {
        public static string ConvertHTMLToRichText(this string p_html)
        {
            if (p_html == null)
            {
                return null;
            }

            string text = p_html.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n")
                .Replace("<p>", "").Replace("</p>", "\n")
                .Replace("<strong>", "<b>").Replace("</strong>", "</b>")
                .Replace("<em>", "<i>").Replace("</em>", "</i>");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}
