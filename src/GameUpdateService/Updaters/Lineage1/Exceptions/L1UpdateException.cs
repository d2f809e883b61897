/*
 * Carries a provider ExceptionCode with its message; the file-update states build one for each
 * ExceptionInfo in a result.
 */
using PRIRAVIO.Lineage1;
using System;

namespace GameUpdateService.Updaters.Lineage1.Exceptions
{
    public class L1UpdateException : Exception
    {
        public L1UpdateException(ExceptionCode code, string message) : base(message)
        {
            Code = code;
        }

        public ExceptionCode Code { get; set; }
    }
}
