/*
 * Wraps a rendered cash collection receipt into an HTML page for e-mail.
 */
using System.Net;

namespace PaymentModules.Encashment
{
    public static class EncashmentCheckToHtmlConverter
    {
        public static string ToHtml(string checkText)
        {
            return "<html><body><pre>" + WebUtility.HtmlEncode(checkText) + "</pre></body></html>";
        }
    }
}
