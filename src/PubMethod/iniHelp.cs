using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PubMethod
{
    /// <summary>
    /// Writes keys of an INI file (UTF-8, CRLF lines).
    /// </summary>
    public class iniHelp
    {
        /// <summary>
        /// Writes key=value under [section], creating the file and the section when missing and
        /// replacing the key where it stands. An empty path writes nothing.
        /// </summary>
        public static void Write(string path, string section, string key, string value)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
            string entry = key + "=" + value;
            int start = lines.FindIndex(l => l.Trim().Equals("[" + section + "]", StringComparison.OrdinalIgnoreCase));
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                // A new key goes after the section's last non-empty line.
                int found = -1;
                int insertAt = start + 1;
                for (int i = start + 1; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    int eq = lines[i].IndexOf('=');
                    if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        found = i;
                        break;
                    }
                    if (lines[i].Trim().Length > 0)
                    {
                        insertAt = i + 1;
                    }
                }
                if (found >= 0)
                {
                    lines[found] = entry;
                }
                else
                {
                    lines.Insert(insertAt, entry);
                }
            }
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n", new UTF8Encoding(false));
        }

        /// <summary>
        /// The same as Write(path, section, key, value); the callers pass "" as the fifth argument
        /// and it has no effect.
        /// </summary>
        public static void Write(string path, string section, string key, string value, string unused)
        {
            Write(path, section, key, value);
        }
    }
}
