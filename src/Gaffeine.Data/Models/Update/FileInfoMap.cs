// FileInfoMap_<GameId>_<version>.dat: plain text, one file a line, fields separated by a TAB:
//     FileName<TAB>FileSize<TAB>FileHash<TAB>FileLevel
// FileName: path relative to the install folder ('\' or '/'; kept with '\'), FileSize: bytes,
// FileHash: SHA-1 of the file as 40 hex digits, FileLevel: download level (0 counts as 1).
// Blank lines and lines starting with '#' are skipped. Example:
//     Bin\Game.dll	1048576	3C5F0E1B9A8D7C6B5A4F3E2D1C0B9A8F7E6D5C4B	1
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The files of one game version, read from a file info map and keyed by FileName.
    /// </summary>
    public class FileInfoMap
    {
        private const int FieldCount = 4;

        private const char FieldSeparator = '\t';

        private Dictionary<string, FileInfo> _Map = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
        private List<KeyValuePair<string, FileInfo>> _List = new List<KeyValuePair<string, FileInfo>>();

        /// <summary>
        /// Reads the map file at <paramref name="path"/>, replacing what the map held. On
        /// ParseError the map keeps its previous entries.
        /// </summary>
        public FileInfoMapError ParseInfoMap(string path)
        {
            List<string[]> lines = ReadFields(path);
            if (lines == null)
            {
                return FileInfoMapError.ParseError;
            }

            var map = new Dictionary<string, FileInfo>(StringComparer.OrdinalIgnoreCase);
            var list = new List<KeyValuePair<string, FileInfo>>();

            foreach (string[] fields in lines)
            {
                if (fields.Length != FieldCount
                    || !TryParseSize(fields[1], out long fileSize)
                    || !int.TryParse(fields[3], NumberStyles.None, CultureInfo.InvariantCulture, out int fileLevel))
                {
                    return FileInfoMapError.ParseError;
                }

                string fileName = NormalizeName(fields[0]);
                if (fileName.Length == 0 || fields[2].Length == 0 || map.ContainsKey(fileName))
                {
                    return FileInfoMapError.ParseError;
                }

                var fileInfo = new FileInfo
                {
                    FileName = fileName,
                    FileSize = fileSize,
                    FileHash = fields[2],
                    FileLevel = fileLevel
                };

                map.Add(fileName, fileInfo);
                list.Add(new KeyValuePair<string, FileInfo>(fileName, fileInfo));
            }

            _Map = map;
            _List = list;
            return FileInfoMapError.None;
        }

        /// <summary>
        /// Finds the entry for <paramref name="fileName"/>; NullValueError and null when absent.
        /// </summary>
        public FileInfoMapError Find(string fileName, out FileInfo fileInfo)
        {
            fileInfo = null;
            if (fileName == null || !_Map.TryGetValue(NormalizeName(fileName), out fileInfo))
            {
                return FileInfoMapError.NullValueError;
            }

            return FileInfoMapError.None;
        }

        /// <summary>
        /// A new list of the entries, keyed by FileName, in file order.
        /// </summary>
        public List<KeyValuePair<string, FileInfo>> GetList()
        {
            return new List<KeyValuePair<string, FileInfo>>(_List);
        }

        /// <summary>
        /// The trimmed fields of each entry line of the file at <paramref name="path"/>, or null
        /// when it cannot be read.
        /// </summary>
        internal static List<string[]> ReadFields(string path)
        {
            string[] lines;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return null;
                }

                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return null;
            }

            return lines
                .Where(line => line.Trim().Length > 0 && !line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                .Select(line => line.Split(FieldSeparator).Select(field => field.Trim()).ToArray())
                .ToList();
        }

        /// <summary>
        /// A relative file name with backslashes, as the updaters build paths.
        /// </summary>
        internal static string NormalizeName(string fileName)
        {
            return fileName.Trim().Replace('/', '\\');
        }

        /// <summary>
        /// Parses a non-negative byte count.
        /// </summary>
        internal static bool TryParseSize(string text, out long size)
        {
            return long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out size);
        }
    }
}
