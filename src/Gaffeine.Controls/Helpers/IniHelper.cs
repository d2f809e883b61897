/*
 * Edits INI files as whole lists of lines: both public methods read every line through ReadLines,
 * find the section with FindSection, and walk entries up to the next header using IsSectionHeader
 * and TrySplitEntry. WriteIniFile changes one line or inserts one, then rewrites the file with
 * WriteLines, so comments, blank lines and unknown entries survive. A single static lock orders
 * the reads and the read-modify-write cycles of every caller in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Gaffeine.Controls.Helpers
{
    /// <summary>
    /// Reads and writes "key=value" entries under "[section]" headers of an INI file, in managed
    /// code. Section and key names match without regard to case; ';' and '#' start comment lines.
    /// </summary>
    public static class IniHelper
    {
        /// <summary>
        /// Held by ReadIniFile only while reading lines, and by WriteIniFile across the whole read,
        /// edit and write, so a reader never sees a half-written file from this process.
        /// </summary>
        private static readonly object _FileLock = new object();

        /// <summary>
        /// The value of <paramref name="key"/> in <paramref name="section"/>, trimmed; string.Empty
        /// when the file, the section or the key is missing.
        /// </summary>
        public static string ReadIniFile(string section, string key, string path)
        {
            // Empty arguments give string.Empty without touching the file.
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            List<string> lines;
            lock (_FileLock)
            {
                lines = ReadLines(path);
            }

            int sectionStart = FindSection(lines, section);
            if (sectionStart < 0)
            {
                return string.Empty;
            }

            // The scan stops at the next header, so a key with the same name in a later section is
            // never returned.
            for (int i = sectionStart + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
            {
                if (TrySplitEntry(lines[i], out string name, out string value)
                    && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                {
                    // The first match wins when a key appears twice in a section.
                    return value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Sets <paramref name="key"/> in <paramref name="section"/> to <paramref name="value"/>,
        /// adding the section or key when missing and keeping every other line.
        /// </summary>
        public static void WriteIniFile(string section, string key, string value, string path)
        {
            if (string.IsNullOrEmpty(section) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
            {
                return;
            }

            // A null value is written as an empty value, "key=".
            string entry = key + "=" + (value ?? string.Empty);

            lock (_FileLock)
            {
                List<string> lines = ReadLines(path);
                int sectionStart = FindSection(lines, section);

                if (sectionStart < 0)
                {
                    // Keeps one blank line between the last existing line and the new section.
                    if (lines.Count > 0 && lines[lines.Count - 1].Trim().Length > 0)
                    {
                        lines.Add(string.Empty);
                    }

                    lines.Add("[" + section + "]");
                    lines.Add(entry);
                }
                else
                {
                    // Starts right after the header, so an empty section gets the entry directly
                    // below it.
                    int insertAt = sectionStart + 1;
                    bool replaced = false;

                    for (int i = sectionStart + 1; i < lines.Count && !IsSectionHeader(lines[i]); i++)
                    {
                        if (TrySplitEntry(lines[i], out string name, out _)
                            && string.Equals(name, key, StringComparison.OrdinalIgnoreCase))
                        {
                            // Only the first matching line is replaced; later duplicates are left
                            // as they are.
                            lines[i] = entry;
                            replaced = true;
                            break;
                        }

                        // Blank lines do not move insertAt, so a new key goes after the section's
                        // last non-blank line. For example, with lines "[a]", "x=1", "", "[b]",
                        // setting y in a inserts "y=2" at index 2, keeping the blank line before
                        // "[b]".
                        if (lines[i].Trim().Length > 0)
                        {
                            insertAt = i + 1;
                        }
                    }

                    if (!replaced)
                    {
                        lines.Insert(insertAt, entry);
                    }
                }

                WriteLines(path, lines);
            }
        }

        private static List<string> ReadLines(string path)
        {
            try
            {
                // A missing file, an IOException or an UnauthorizedAccessException all give an
                // empty list.
                return File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            }
            catch (IOException)
            {
                return new List<string>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Rewrites the file in place: opening an existing file without replacing it also works
        /// when the file is hidden.
        /// </summary>
        private static void WriteLines(string path, List<string> lines)
        {
            // Creates the folder first so OpenOrCreate can create a file in a new directory.
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                // Truncates the old content so a shorter list leaves no stale lines at the end of
                // the file.
                stream.SetLength(0);
                foreach (string line in lines)
                {
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// The index of the "[section]" line, or -1.
        /// </summary>
        private static int FindSection(List<string> lines, string section)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                // The line is already trimmed, so Substring strips just the brackets; "[ General
                // ]" matches "general".
                if (IsSectionHeader(line)
                    && string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        private static bool IsSectionHeader(string line)
        {
            string trimmed = line.Trim();
            // "[]" also counts as a header, one with an empty name.
            return trimmed.Length >= 2 && trimmed[0] == '[' && trimmed[trimmed.Length - 1] == ']';
        }

        private static bool TrySplitEntry(string line, out string name, out string value)
        {
            name = null;
            value = null;

            string trimmed = line.Trim();
            int equals = trimmed.IndexOf('=');
            // equals <= 0 rejects lines with no '=' and lines that start with '='.
            if (trimmed.Length == 0 || trimmed[0] == ';' || trimmed[0] == '#' || equals <= 0)
            {
                return false;
            }

            name = trimmed.Substring(0, equals).Trim();
            // Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c".
            value = trimmed.Substring(equals + 1).Trim();
            return true;
        }
    }
}
