using System.Collections.Generic;
using System.Linq;

namespace Gaffeine.Data.Models.Update
{
    /// <summary>
    /// The work of one update step, from one global version to the next.
    /// </summary>
    public class UpdateInfo
    {
        private const int DefaultLevelKey = 1;

        private readonly object _RecoverLock = new object();
        private readonly Dictionary<string, UpdateFileInfo> _RecoverMap = new Dictionary<string, UpdateFileInfo>(System.StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _RecoverOrder = new List<string>();

        /// <summary>
        /// Starts with an empty list under level key 1.
        /// </summary>
        public UpdateInfo()
        {
            UpdateInfoMap = new Dictionary<int, List<UpdateFileInfo>>
            {
                { DefaultLevelKey, new List<UpdateFileInfo>() }
            };
        }

        /// <summary>
        /// The global version updated from.
        /// </summary>
        public int OldGlobalVersion { get; set; }

        /// <summary>
        /// The global version updated to.
        /// </summary>
        public int NewGlobalVersion { get; set; }

        /// <summary>
        /// The files of the version updated from.
        /// </summary>
        public FileInfoMap OldFileInfoMap { get; set; }

        /// <summary>
        /// The files of the version updated to.
        /// </summary>
        public FileInfoMap NewFileInfoMap { get; set; }

        /// <summary>
        /// The patch repository entries of the version updated to.
        /// </summary>
        public PatchInfoMap NewPatchInfoMap { get; set; }

        /// <summary>
        /// The files to update, by file level.
        /// </summary>
        public Dictionary<int, List<UpdateFileInfo>> UpdateInfoMap { get; }

        /// <summary>
        /// Queues <paramref name="updateFileInfo"/> for recovery under <paramref name="fileName"/>;
        /// a second entry for the same name replaces the first. Safe to call from several threads.
        /// </summary>
        public void AddRecoverList(string fileName, UpdateFileInfo updateFileInfo)
        {
            string key = fileName ?? updateFileInfo?.FileName ?? string.Empty;
            lock (_RecoverLock)
            {
                if (!_RecoverMap.ContainsKey(key))
                {
                    _RecoverOrder.Add(key);
                }

                _RecoverMap[key] = updateFileInfo;
            }
        }

        /// <summary>
        /// A new list of the queued recovery entries in the order they were first queued; never null.
        /// </summary>
        public List<UpdateFileInfo> GetRecoverList()
        {
            lock (_RecoverLock)
            {
                return _RecoverOrder.Select(key => _RecoverMap[key]).Where(info => info != null).ToList();
            }
        }
    }
}
