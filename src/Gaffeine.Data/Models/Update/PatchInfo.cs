using System.Collections.Generic;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// One file of a version's patch repository, as the patch file info describes it: the
    /// LZMA-compressed file under "&lt;repo&gt;/&lt;GameId&gt;/&lt;version&gt;/Patch/", whole or in parts.
    /// </summary>
    public class PatchInfo
    {
        /// <summary>
        /// The entry's name, with backslashes: the installed file's relative path, or that path
        /// plus ".dlt" for a delta entry. A split part carries its whole file's name.
        /// </summary>
        public string FileName { get; internal set; }

        /// <summary>
        /// The size in bytes of the compressed file in the repository (for a split file, of all
        /// parts together; for a part, of that part).
        /// </summary>
        public long FileSize { get; internal set; }

        /// <summary>
        /// The SHA-1, as hex digits, of the compressed file in the repository (for a part, of
        /// that part).
        /// </summary>
        public string FileHash { get; internal set; }

        /// <summary>
        /// The kind of entry.
        /// </summary>
        public UpdateFileLevel UpdateType { get; internal set; }

        /// <summary>
        /// The number of parts the compressed file is split into; 1 when it is whole.
        /// </summary>
        public int FileSeparatedCount { get; internal set; } = 1;

        /// <summary>
        /// The parts, in order, when FileSeparatedCount is above 1; empty otherwise.
        /// </summary>
        public List<PatchInfo> ChildFileList { get; } = new List<PatchInfo>();

        /// <summary>
        /// The path of the file to download, relative to the repository's Patch folder, with
        /// backslashes: "&lt;FileName&gt;.zip", or "&lt;FileName&gt;.zNN" (NN = 01, 02, ...) for a part.
        /// </summary>
        public string DownloadFileName { get; internal set; }
    }
}
