/*
 * Message-only exceptions: the progress controller throws NegativeNumberException for negative
 * counts, and StartAsync throws L1AlreadyUpdateStartedException while an update is running.
 */
using System;

namespace GameUpdateService.Updaters.Lineage1.Exceptions
{
    public class NegativeNumberException : Exception
    {
        public NegativeNumberException(string message) : base(message)
        {

        }
    }

    public class L1AlreadyUpdateStartedException : Exception
    {
        public L1AlreadyUpdateStartedException(string message) : base(message)
        {

        }
    }
}
