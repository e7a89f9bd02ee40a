/*
 * Looks up one value in an INI-style text file by section and key, rereading the whole file on
 * every call; names match case-insensitively and headers, keys and values are trimmed.
 */
using System;
using System.IO;

namespace LanriNex
{
    class IniFile
    {
        private readonly string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        public string Read(string key, string section)
        {
            string current = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                var eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            // The result is an empty string, not null, when nothing matches, including a key
            // placed before any section header.
            return "";
        }
    }
}
