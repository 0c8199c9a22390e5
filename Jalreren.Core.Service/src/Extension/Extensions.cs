/*
 * Helpers: one copies a list of DictionaryEntry items into an IDictionary under string keys, and
 * one builds a ByteArrayResponse from a response formatter.
 */
using System.Collections;
using System.Collections.Generic;
using Nancy;

namespace Jalreren.Core.Service.Extension
{
    public static class Extensions
    {
        public static IDictionary AddRange(this IDictionary dict, IList<DictionaryEntry> list)
        {
            // A null list returns null rather than the untouched dictionary, so callers must not
            // assume the result equals dict.
            if (list == null)
            {
                return null;
            }
            foreach (var item in list)
            {
                // Keys are stored as their ToString text, so an integer key 5 becomes "5"; a null
                // key throws here.
                dict.Add(item.Key.ToString(), item.Value);
                
            }
            return dict;
        }

        /// <summary>
        /// The formatter is not used; it only lets the method be called as an extension.
        /// </summary>
        public static Response FromByteArray(this IResponseFormatter formatter, byte[] body, string contentType = null)
        {
            return new ByteArrayResponse(body, contentType);
        }
    }
}
