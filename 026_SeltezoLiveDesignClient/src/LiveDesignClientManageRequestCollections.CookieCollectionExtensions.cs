/*
 * Helpers over CookieCollection. One copies its items into a typed list, and the other looks up a
 * cookie's value by name on top of that list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Seltezo.LiveDesign.Client
{
    public static class CookieCollectionExtensions
    {
        public static List<Cookie> ToList(this CookieCollection cookies)
        {
            List<Cookie> cookieList =  new List<Cookie>();
            // The loop walks the collection as plain objects. Each item is cast, and anything that
            // is not a Cookie is skipped.
            foreach (var c in cookies)
            {
                Cookie cookie = c as Cookie;
                if (cookie != null)
                {
                    cookieList.Add(cookie);
                }
            }

            return cookieList;
        }
        
        public static string GetCookieValue(this CookieCollection cookies, string cookieName)
        {
            // The name must match exactly, case included. When there is no match the method
            // returns an empty string, never null.
            var cookie = cookies.ToList().FirstOrDefault((c) =>
            {
                return c.Name == cookieName;
            });

            if (cookie != null)
            {
                return cookie.Value;
            }

            return string.Empty;
        }
    }
}
