/*
 * Adds LINQ-friendly helpers over CookieCollection: ToList copies its Cookie items into a list,
 * and GetCookieValue searches that list by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;


namespace Seltezo.LiveDesign.Client.Utils
{
    public static class CookieCollectionExtensions
    {
        public static List<Cookie> ToList(this CookieCollection cookies)
        {
            var list = new List<Cookie>();
            foreach (var o in cookies)
            {
                var cookie = o as Cookie;
                if (cookie != null)
                {
                    list.Add(cookie);
                }
            }

            return list;
        }

        public static string GetCookieValue(this CookieCollection cookies, string cookieName)
        {
            // Matches the name exactly and case-sensitively, taking the first of any duplicates. A
            // missing cookie returns an empty string, the same as a cookie whose value is empty.
            var cookie = cookies.ToList().FirstOrDefault(c => c.Name == cookieName);
            if (cookie != null)
            {
                return cookie.Value;
            }

            return string.Empty;
        }
    }
}
