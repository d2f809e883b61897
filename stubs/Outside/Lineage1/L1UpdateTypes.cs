// Stand-in for the data types of the game's own patch module: only what the update state machine uses.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PRIRAVIO.Lineage1
{
    /// <summary>
    /// Which update server the module talks to. The names must equal those of the launcher's own
    /// server enum, which is mapped to this one by name.
    /// </summary>
    public enum ServerType
    {
        Live,
        Test,
        Dev,
    }

    /// <summary>
    /// Layout of the packed game data.
    /// </summary>
    public enum PackingVersion
    {
        v2,
    }

    /// <summary>
    /// Kind of an error the module reports in its result.
    /// </summary>
    public enum ExceptionCode
    {
        FileAccess,
    }

    /// <summary>
    /// How a download, packing or restore run ended. Reported before the <see cref="ResultInfo"/>.
    /// </summary>
    public class FinishInfo
    {
        public enum FinishState
        {
            /// <summary>
            /// No finish was reported.
            /// </summary>
            None,
            Success,
            Cancel,
            Error,
        }

        public FinishState state;

        public FinishInfo(FinishState state)
        {
            this.state = state;
        }
    }

    /// <summary>
    /// Progress of a run, item by item. An item may be reported more than once.
    /// </summary>
    public class ProgressInfo
    {
        /// <summary>
        /// Index of the item being worked on.
        /// </summary>
        public int currentOrderInTotalItems;

        /// <summary>
        /// Number of items in the run.
        /// </summary>
        public int totalOrderInTotalItems;
    }

    /// <summary>
    /// One error reported in a <see cref="ResultInfo"/>.
    /// </summary>
    public class ExceptionInfo
    {
        private readonly ExceptionCode _Code;

        private readonly string _Message;

        public ExceptionInfo(ExceptionCode code, string message)
        {
            _Code = code;
            _Message = message;
        }

        public ExceptionCode GetCode()
        {
            return _Code;
        }

        public string GetMessage()
        {
            return _Message;
        }
    }

    /// <summary>
    /// The result of a run, reported after its <see cref="FinishInfo"/>.
    /// </summary>
    public class ResultInfo
    {
        private readonly List<ExceptionInfo> _Errors;

        public ResultInfo(IEnumerable<ExceptionInfo> errors)
        {
            _Errors = errors.ToList();
        }

        /// <summary>
        /// The <see cref="ExceptionInfo"/> items of the run; empty when it had no error.
        /// </summary>
        public IEnumerable GetErrors()
        {
            return _Errors;
        }
    }

    /// <summary>
    /// Work an update still has to do.
    /// </summary>
    public class UpdateOverview
    {
        public int DownloadFileCount;

        public int PackingFileCount;
    }

    /// <summary>
    /// Work a restore still has to do.
    /// </summary>
    public class RecoveryOverview
    {
        public int RecoveryFileCount;
    }
}
