using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// One file an update run downloads, patches, replaces or deletes.
    /// </summary>
    public class UpdateFileInfo
    {
        /// <summary>
        /// An entry for the file <paramref name="fileInfo"/> describes, downloaded from the entry
        /// <paramref name="patchInfo"/> of version <paramref name="globalVersion"/>'s patch
        /// repository. <paramref name="fileInfo"/> may be null (a separate release package): the
        /// file is then the downloaded file itself.
        /// </summary>
        public UpdateFileInfo(FileInfo fileInfo, PatchInfo patchInfo, UpdateFileType type, string repositoryAddress, string gameId, int globalVersion)
        {
            FileName = fileInfo?.FileName ?? patchInfo.FileName;
            FileSize = fileInfo?.FileSize ?? patchInfo.FileSize;
            FileHash = fileInfo?.FileHash ?? patchInfo.FileHash;
            UpdateFileType = type;
            DestinationFilePath = patchInfo.DownloadFileName;
            DownloadUrl = MakeDownloadUrl(repositoryAddress, gameId, globalVersion, patchInfo.DownloadFileName);
            DownloadFileSize = patchInfo.FileSize;
            DownloadFileHash = patchInfo.FileHash;
            CompressedCount = Math.Max(1, patchInfo.FileSeparatedCount);
            ChildFileList = new List<UpdateFileInfo>();

            if (CompressedCount > 1)
            {
                foreach (PatchInfo part in patchInfo.ChildFileList)
                {
                    ChildFileList.Add(new UpdateFileInfo(this, part, repositoryAddress, gameId, globalVersion));
                }
            }
        }

        /// <summary>
        /// An entry with nothing to download, for an installed file the update deletes
        /// (the caller sets UpdateFileType to Removed).
        /// </summary>
        public UpdateFileInfo(FileInfo fileInfo)
        {
            FileName = fileInfo.FileName;
            FileSize = fileInfo.FileSize;
            FileHash = fileInfo.FileHash;
            UpdateFileType = UpdateFileType.Null;
            DestinationFilePath = string.Empty;
            DownloadUrl = string.Empty;
            DownloadFileSize = 0;
            DownloadFileHash = string.Empty;
            CompressedCount = 0;
            ChildFileList = new List<UpdateFileInfo>();
        }

        /// <summary>
        /// A part of <paramref name="parent"/>'s split download: it patches the same file, and
        /// its own download is the part.
        /// </summary>
        private UpdateFileInfo(UpdateFileInfo parent, PatchInfo part, string repositoryAddress, string gameId, int globalVersion)
        {
            FileName = parent.FileName;
            FileSize = parent.FileSize;
            FileHash = parent.FileHash;
            UpdateFileType = parent.UpdateFileType;
            DestinationFilePath = part.DownloadFileName;
            DownloadUrl = MakeDownloadUrl(repositoryAddress, gameId, globalVersion, part.DownloadFileName);
            DownloadFileSize = part.FileSize;
            DownloadFileHash = part.FileHash;
            CompressedCount = parent.CompressedCount;
            ChildFileList = new List<UpdateFileInfo>();
        }

        /// <summary>
        /// The installed file's path relative to the install folder, with backslashes.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// The installed file's size in bytes (without a file map entry, the download's size).
        /// </summary>
        public long FileSize { get; }

        /// <summary>
        /// The SHA-1 of the installed file once updated (without a file map entry, the download's).
        /// </summary>
        public string FileHash { get; }

        /// <summary>
        /// What the update does with this file.
        /// </summary>
        public UpdateFileType UpdateFileType { get; set; }

        /// <summary>
        /// Where the download is saved, relative to the local patch folder's "Patch\" folder, with
        /// backslashes: "&lt;name&gt;.zip", "&lt;name&gt;.dlt.zip" for a delta, "&lt;name&gt;.zNN" for a part;
        /// empty when nothing is downloaded.
        /// </summary>
        public string DestinationFilePath { get; }

        /// <summary>
        /// "http://&lt;repository&gt;/&lt;GameId&gt;/&lt;version&gt;/Patch/&lt;DestinationFilePath with '/'&gt;";
        /// empty when nothing is downloaded.
        /// </summary>
        public string DownloadUrl { get; }

        /// <summary>
        /// The size in bytes of the download (for a split file, of all parts together).
        /// </summary>
        public long DownloadFileSize { get; }

        /// <summary>
        /// The SHA-1 of the download as hex digits.
        /// </summary>
        public string DownloadFileHash { get; }

        /// <summary>
        /// The number of parts the download is split into: 1 when whole, 0 when nothing is
        /// downloaded. A part carries its whole file's count.
        /// </summary>
        public int CompressedCount { get; }

        /// <summary>
        /// The parts, in order, of a split download; otherwise empty, and the downloader adds the
        /// entry itself.
        /// </summary>
        public List<UpdateFileInfo> ChildFileList { get; }

        /// <summary>
        /// The URL of <paramref name="relativePath"/> in the patch folder of version
        /// <paramref name="globalVersion"/>, each path segment escaped.
        /// </summary>
        private static string MakeDownloadUrl(string repositoryAddress, string gameId, int globalVersion, string relativePath)
        {
            string path = string.Join("/", relativePath
                .Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.EscapeDataString));

            return $"http://{repositoryAddress}/{gameId}/{globalVersion}/Patch/{path}";
        }
    }
}
