using System;
using System.Collections.Generic;
using System.Text;

namespace PubMethod
{
    /// <summary>
    /// Page ranges such as "1,3,5-7": groups of pages are separated by ';', parts by ','.
    /// </summary>
    public class Fpagenum
    {
        /// <summary>
        /// The 1-based pages of the range within 1..pageCount, ascending and without duplicates.
        /// ';' counts as ','. "all" gives every page; an empty or unusable range an empty list.
        /// </summary>
        public static List<int> GetPage(string range, int pageCount)
        {
            string text = Normalize(range);
            SortedSet<int> pages = new SortedSet<int>();
            if (text.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                text = "1-" + pageCount;
            }
            foreach (int[] run in ParseGroup(text.Replace(';', ',')))
            {
                for (int p = run[0]; p <= Math.Min(run[1], pageCount); p++)
                {
                    pages.Add(p);
                }
            }
            return new List<int>(pages);
        }

        /// <summary>
        /// The range normalised: spaces removed, Chinese separators and dash variants replaced,
        /// empty parts and groups dropped, and the pages of each ';' group merged into ascending
        /// runs ("3,1-2" gives "1-3").
        /// </summary>
        public static string strMergeNum(string range)
        {
            List<string> groups = new List<string>();
            foreach (string group in Normalize(range).Split(';'))
            {
                if (group.Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    groups.Add(group);
                    continue;
                }
                List<int[]> runs = ParseGroup(group);
                runs.Sort((a, b) => a[0].CompareTo(b[0]));
                List<string> parts = new List<string>();
                for (int i = 0; i < runs.Count; i++)
                {
                    int from = runs[i][0];
                    int to = runs[i][1];
                    while (i + 1 < runs.Count && runs[i + 1][0] <= to + 1)
                    {
                        to = Math.Max(to, runs[++i][1]);
                    }
                    parts.Add(from == to ? from.ToString() : from + "-" + to);
                }
                if (parts.Count > 0)
                {
                    groups.Add(string.Join(",", parts));
                }
            }
            return string.Join(";", groups);
        }

        /// <summary>
        /// The same as strMergeNum(range): the callers show no use for the flag.
        /// </summary>
        public static string strMergeNum(string range, bool flag)
        {
            return strMergeNum(range);
        }

        /// <summary>
        /// The pages within 1..pageCount that are NOT in the range, as runs such as "3-5,8".
        /// A range that selects no page (empty or unusable) gives "".
        /// </summary>
        public static string numberDeduction(string range, int pageCount)
        {
            List<int> pages = GetPage(range, pageCount);
            if (pages.Count == 0)
            {
                return "";
            }
            List<string> rest = new List<string>();
            for (int p = 1; p <= pageCount; p++)
            {
                if (!pages.Contains(p))
                {
                    rest.Add(p.ToString());
                }
            }
            return strMergeNum(string.Join(",", rest));
        }

        /// <summary>
        /// Removes white space and turns Chinese commas and semicolons and dash variants into
        /// ',', ';' and '-'.
        /// </summary>
        private static string Normalize(string range)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in range ?? "")
            {
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }
                if ("，、".IndexOf(c) >= 0)
                {
                    sb.Append(',');
                }
                else if (c == '；')
                {
                    sb.Append(';');
                }
                else if ("－—–‐−".IndexOf(c) >= 0)
                {
                    sb.Append('-');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The runs {from, to} of a ','-separated group, from at least 1; unusable parts are
        /// dropped and "7-5" reads as "5-7".
        /// </summary>
        private static List<int[]> ParseGroup(string group)
        {
            List<int[]> runs = new List<int[]>();
            foreach (string part in group.Split(','))
            {
                string[] ends = part.Split('-');
                int from;
                int to;
                if (ends.Length > 2 || !int.TryParse(ends[0], out from) || !int.TryParse(ends[ends.Length - 1], out to))
                {
                    continue;
                }
                if (from > to)
                {
                    int t = from;
                    from = to;
                    to = t;
                }
                if (to >= 1)
                {
                    runs.Add(new int[] { Math.Max(from, 1), to });
                }
            }
            return runs;
        }
    }
}
