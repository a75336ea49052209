namespace IISManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The preferences: one INI file in the application folder, with [SECTION] headers and
    /// KEY=VALUE lines. Sections and keys ignore case, as Windows INI files do.
    /// </summary>
    internal static class IniFile
    {
        internal static string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IISManager.ini");

        /// <summary>
        /// Reads a value; an empty string when the file, the section or the key is missing.
        /// </summary>
        public static string ReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Writes a value, replacing the key's line, or adding the key at the end of its section,
        /// or adding the section at the end of the file.
        /// </summary>
        public static void WriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int sectionEnd;
            int index = FindKey(lines, section, key, out sectionEnd);
            string line = key + "=" + value;
            if (index >= 0)
            {
                lines[index] = line;
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, line);
            }
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(FilePath, lines.ToArray());
        }

        private static List<string> ReadLines()
        {
            return File.Exists(FilePath) ? new List<string>(File.ReadAllLines(FilePath)) : new List<string>();
        }

        /// <summary>
        /// Gives the index of the key's line in the section, or -1, and the index just after the
        /// section's last non-blank line (-1 when there is no such section).
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    inSection = string.Equals(text.Substring(1, text.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (!inSection || text.Length == 0)
                {
                    continue;
                }
                else if (text.IndexOf('=') > 0 && string.Equals(text.Substring(0, text.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
                if (inSection)
                {
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
