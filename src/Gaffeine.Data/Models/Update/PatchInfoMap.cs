// PatchFileInfo_<GameId>_<version>.dat: plain text, one entry a line, fields separated by a TAB:
//     FileName<TAB>FileSize<TAB>FileHash<TAB>UpdateType<TAB>FileSeparatedCount[<TAB>PartSize<TAB>PartHash]...
// FileName: the installed file's relative path ('\' or '/'; kept with '\'), or that path plus
// ".dlt" for its delta (VCDIFF) entry. The entry's file sits LZMA-compressed in the repository's
// Patch folder as "<FileName>.zip". FileSize/FileHash: size in bytes and SHA-1 (40 hex digits)
// of that compressed file. UpdateType: an UpdateFileLevel name: None (unchanged, or a ".dlt"
// entry), Plain (changed, whole file), HalfOfGarlic (changed, delta under "<FileName>.dlt"),
// Core/Separate (separate release packages, taken in file order). FileSeparatedCount: 1 for a
// whole file; N > 1 when "<FileName>.zip" is split into the parts "<FileName>.z01" ...
// "<FileName>.zNN" (concatenated in order they give the .zip), and then N PartSize/PartHash
// pairs follow, one per part in order. Every file of the FileInfoMap needs an entry.
// Blank lines and lines starting with '#' are skipped. Examples:
//     Bin\Game.dll	524288	<sha1 of Game.dll.zip>	HalfOfGarlic	1
//     Bin\Game.dll.dlt	2048	<sha1 of Game.dll.dlt.zip>	None	1
//     Data\Big.pak	300	<sha1 of Big.pak.zip>	Plain	2	200	<sha1 of Big.pak.z01>	100	<sha1 of Big.pak.z02>
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The patch repository entries of one game version, read from a patch file info and keyed
    /// by FileName.
    /// </summary>
    public class PatchInfoMap
    {
        private const int FieldCount = 5;
        private const string WholeFileExtension = ".zip";
        private const string PartExtension = ".z";

        private Dictionary<string, PatchInfo> _Map = new Dictionary<string, PatchInfo>(StringComparer.OrdinalIgnoreCase);
        private List<KeyValuePair<string, PatchInfo>> _List = new List<KeyValuePair<string, PatchInfo>>();

        /// <summary>
        /// Reads the patch file info at <paramref name="path"/>, replacing what the map held. On
        /// ParseError the map keeps its previous entries.
        /// </summary>
        public FileInfoMapError ParseInfoMap(string path)
        {
            List<string[]> lines = FileInfoMap.ReadFields(path);
            if (lines == null)
            {
                return FileInfoMapError.ParseError;
            }

            var map = new Dictionary<string, PatchInfo>(StringComparer.OrdinalIgnoreCase);
            var list = new List<KeyValuePair<string, PatchInfo>>();

            foreach (string[] fields in lines)
            {
                PatchInfo patchInfo = ParseEntry(fields);
                if (patchInfo == null || map.ContainsKey(patchInfo.FileName))
                {
                    return FileInfoMapError.ParseError;
                }

                map.Add(patchInfo.FileName, patchInfo);
                list.Add(new KeyValuePair<string, PatchInfo>(patchInfo.FileName, patchInfo));
            }

            _Map = map;
            _List = list;
            return FileInfoMapError.None;
        }

        /// <summary>
        /// Finds the entry for <paramref name="fileName"/>; NullValueError and null when absent.
        /// </summary>
        public FileInfoMapError Find(string fileName, out PatchInfo patchInfo)
        {
            patchInfo = null;
            if (fileName == null || !_Map.TryGetValue(FileInfoMap.NormalizeName(fileName), out patchInfo))
            {
                return FileInfoMapError.NullValueError;
            }

            return FileInfoMapError.None;
        }

        /// <summary>
        /// A new list of the entries, keyed by FileName, in file order.
        /// </summary>
        public List<KeyValuePair<string, PatchInfo>> GetList()
        {
            return new List<KeyValuePair<string, PatchInfo>>(_List);
        }

        /// <summary>
        /// One line's entry with its parts, or null when the line is not in the format.
        /// </summary>
        private static PatchInfo ParseEntry(string[] fields)
        {
            if (fields.Length < FieldCount
                || !FileInfoMap.TryParseSize(fields[1], out long fileSize)
                || !Enum.TryParse(fields[3], true, out UpdateFileLevel updateType)
                || !Enum.IsDefined(typeof(UpdateFileLevel), updateType)
                || !int.TryParse(fields[4], NumberStyles.None, CultureInfo.InvariantCulture, out int separatedCount)
                || separatedCount < 1
                || fields.Length != (separatedCount == 1 ? FieldCount : FieldCount + 2 * separatedCount))
            {
                return null;
            }

            string fileName = FileInfoMap.NormalizeName(fields[0]);
            if (fileName.Length == 0 || fields[2].Length == 0)
            {
                return null;
            }

            var patchInfo = new PatchInfo
            {
                FileName = fileName,
                FileSize = fileSize,
                FileHash = fields[2],
                UpdateType = updateType,
                FileSeparatedCount = separatedCount,
                DownloadFileName = fileName + WholeFileExtension
            };

            if (separatedCount == 1)
            {
                return patchInfo;
            }

            for (int part = 1; part <= separatedCount; part++)
            {
                int field = FieldCount + 2 * (part - 1);
                if (!FileInfoMap.TryParseSize(fields[field], out long partSize) || fields[field + 1].Length == 0)
                {
                    return null;
                }

                patchInfo.ChildFileList.Add(new PatchInfo
                {
                    FileName = fileName,
                    FileSize = partSize,
                    FileHash = fields[field + 1],
                    UpdateType = updateType,
                    FileSeparatedCount = 1,
                    DownloadFileName = fileName + PartExtension + part.ToString("D2", CultureInfo.InvariantCulture)
                });
            }

            return patchInfo;
        }
    }
}
