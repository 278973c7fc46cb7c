/*
 * Provides string helpers that strip markup and decode HTML entities and URL escapes, plus a
 * serializable request record and a URL parser. Url.ParseUrl matches an http or https address with
 * one regular expression. It then runs smaller expressions over the captured domain, path and
 * query to fill the part properties, the segment lists and the query dictionary. ToString and
 * Domain read those values back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace calvaVan.Net
{
    /// <summary>
    /// コンバートに関する便利メソッド集
    /// </summary>
    public static class WebUtility
    {
        /// <summary>
        /// タグを除去する
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string StripTags(this string html)
        {
            // Removes each '<' up to the nearest '>', plus one newline right after it; Singleline
            // lets a tag span lines. Example: "<b>Hi</b>\n" becomes "Hi". Any text between a '<'
            // and a later '>' is removed, whether or not it is a tag.
            return Regex.Replace(html, "<.+?>\\n?|<\\/\\S>", "", RegexOptions.Singleline);
        }

        /// <summary>
        /// escape化されたHTML を unescapeする
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string HtmlSpecialChars_Decode(this string url)
        {
            // Turns entity references back into characters, e.g. "&amp;" becomes "&".
            return HttpUtility.HtmlDecode(url);
        }

        /// <summary>
        /// URLデコード
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string UrlDecode(this string url)
        {
            // Decodes %-escapes and turns '+' into a space: "a%20b+c" becomes "a b c".
            return HttpUtility.UrlDecode(url);
        }
    }

    [System.Serializable()]
    public class Request
    {
        public string Url { get; set; }
        public Methods Method { get; set; }
        /// <summary>
        /// Starts as an empty list so callers can add form data without a null check.
        /// </summary>
        public List<FormData> Params { get; set; } = new List<FormData>();

        public Request(string url, Methods method)
        {
            Url = url;
            Method = method;
        }
        public Request()
        {

        }
    }

    /// <summary>
    /// BaseURLから各パーツを取り出す
    /// </summary>
    public class Url
    {
        public string Original { get; set; }
        public string Scheme { get; set; }
        public string Host { get; set; }

        /// <summary>
        /// あいうえお.jp → jp
        /// </summary>
        public string Top { get; set; }
        /// <summary>
        /// あいうえお.jp → あいうえお
        /// </summary>
        public string Second { get; set; }
        /// <summary>
        /// XXX.あいうえお.jp → XXX
        /// </summary>
        public string Third { get; set; }
        /// <summary>
        /// ZZZ.あいうえお.jpの場合 ZZZが入る
        /// </summary>
        public string Sub { get; set; }
        /// <summary>
        /// ParseUrl fills this with the non-empty parts in the order Sub, Third, Second, Top.
        /// </summary>
        public List<string> Domains { get; set; } = new List<string>();
        public string Path { get; set; }
        /// <summary>
        /// Path segments in order, with empty segments dropped.
        /// </summary>
        public List<string> Pathes { get; set; } = new List<string>();
        /// <summary>
        /// Maps HTML-decoded query keys to URL-decoded values; a key that appears again overwrites
        /// the earlier value.
        /// </summary>
        public Dictionary<string, string> Query { get; set; } = new Dictionary<string, string>();


        public Url()
        {

        }

        public Url(string url)
        {
            ParseUrl(url);
        }

        /// <summary>
        /// Joins the non-null parts with '/' without trimming: Combine("a", "b") gives "a/b", while
        /// Combine("a/", "b") gives "a//b".
        /// </summary>
        public static string Combine(string path1, string path2, string? path3=null,string? path4 = null)
        {
            return string.Join("/", new string?[] { path1, path2, path3, path4 }.Where(p => p != null));
        }

        public void ParseUrl(string url)
        {
            Original = url;

            Match match = Regex.Match(url, @"^(?<SCHEME>https?):\/\/((?<HOST>www)\.)?(?<DOMAIN>[\w\.-]+)(:\d+)?(\/(?<PATH>[^?]*))?(\?(?<QUERY>[\w\.\-\/&=%;:+]+))?$", RegexOptions.IgnoreCase);
            if (match.Success == false)
            {
                // On failure only Original is set; every other property keeps its earlier value.
                return;
            }

            Scheme = match.Result("${SCHEME}");
            Host = match.Result("${HOST}");

            var domain = match.Result("${DOMAIN}");
            if (domain != null)
            {
                // TOP needs a final dot-part, so the optional groups fill from the left.
                // "sub.example.co.jp" gives Sub "sub", Third "example", Second "co" and Top "jp".
                // "example.jp" gives Third "example" and Top "jp", with Sub and Second empty.
                MatchCollection domainMatches = Regex.Matches(domain, @"((?<SUB>[\w-]+)\.)?(?<THIRD>[\w-]+)(\.(?<SECOND>[\w]+))?(\.(?<TOP>[\w]+))", RegexOptions.IgnoreCase);
                if (domainMatches.Count > 0)
                {
                    Top = domainMatches[0].Result("${TOP}");
                    Second = domainMatches[0].Result("${SECOND}");
                    Third = domainMatches[0].Result("${THIRD}");
                    Sub = domainMatches[0].Result("${SUB}");
                    // Unmatched groups yield empty strings, which this filter drops.
                    Domains.AddRange(new string?[]
                    {
                        Sub, Third, Second, Top
                    }.Where(s => s != string.Empty)!);
                }
            }

            var path = match.Result("${PATH}");
            if (path != null)
            {
                Path = path;
                // Splitting on runs of non-slash characters drops empty segments: "a//b/" yields
                // "a" and "b".
                MatchCollection pathMatches = Regex.Matches(path, @"[^\/]+", RegexOptions.IgnoreCase);

                foreach (Match m in pathMatches)
                {
                    Pathes.Add(m.Value);
                }
            }

            var query = match.Result("${QUERY}");
            if (query != null)
            {
                // A part without '=' never matches and is skipped, so "a&b=1" gives only b mapped
                // to 1.
                MatchCollection queryMatches = Regex.Matches(query, "(?<KEY>[^&]*?)=(?<VALUE>[^&]*)", RegexOptions.IgnoreCase);

                foreach (Match m in queryMatches)
                {
                    // A repeated query parameter keeps its last value.
                    Query[m.Result("${KEY}").HtmlSpecialChars_Decode()] = HttpUtility.UrlDecode(m.Result("${VALUE}"));
                }
            }
        }

        public override string ToString()
        {
            // Each list prints as "[index] => value" pairs joined by ", ".
            string domain = string.Join(", ", Domains.Select((x, i) => $"[{i}] => {x}"));
            string path = string.Join(", ", Pathes.Select((x, i) => $"[{i}] => {x}"));
            string query = string.Join(", ", Query.Select(x => $"[{x.Key}] => {x.Value ?? x.Value}"));

            return $"{Scheme}, {Host}, ({domain}), ({path}), ({query})";
        }

        public string Domain()
        {
            return $"{Scheme}://" + string.Join(".", new List<string>() { Host, Sub, Third, Second, Top }.Where(t => t != string.Empty)) + "/";
        }
    }
}
