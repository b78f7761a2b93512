/*
 * Joins each pair as key=value with & between them after a leading ?, so {a:1, b:2} gives ?a=1&b=2
 * and an empty dictionary gives just ?.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxbeZo.Http
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// "?k=v&amp;..." を返す. 値は呼び出し側でエンコードしておく.
        /// </summary>
        public static string ToQueryString(this Dictionary<string, string> param)
        {
            return "?" + string.Join("&", param.Select(x => x.Key + "=" + x.Value));
        }
    }
}
