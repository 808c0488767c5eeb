/*
 * Builds a URL query string immutably: each Add returns a new instance holding a copy of the
 * earlier pairs plus the new one, leaving the caller's instance unchanged. ToString joins the
 * pairs in insertion order into URL-encoded text.
 */
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace Seltezo.Renderers.Helm
{
    public class QueryString

    {
        private readonly List<KeyValuePair<string, string>> _parameters = new List<KeyValuePair<string, string>>();
        private QueryString(List<KeyValuePair<string, string>> parameters)
        {
            _parameters = new List<KeyValuePair<string, string>>(parameters);
        }
        public QueryString() { }
        public QueryString Add(string key, string value)
        {
            // The initializer appends to the copied list, so duplicate keys are kept, in order.
            return new QueryString(_parameters) {
                _parameters = { new KeyValuePair<string, string>(key, value) }
            };
        }
        public override string ToString()
        {
            if (_parameters.Count == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            // For example, pairs (a,1),(b,x y) give "?a=1&b=x+y"; with no pairs the result is
            // empty, without "?".
            sb.Append("?");
            for (int i = 0; i < _parameters.Count; i++)
            {
                if (i > 0)
                    sb.Append("&");
                sb.Append(HttpUtility.UrlEncode(_parameters[i].Key));
                sb.Append("=");
                sb.Append(HttpUtility.UrlEncode(_parameters[i].Value));
            }
            return sb.ToString();
        }
    }
}
