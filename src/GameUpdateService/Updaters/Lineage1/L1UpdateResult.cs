/*
 * Immutable outcome of a phase: its final L1ResultState and the provider errors gathered with it,
 * which may be an empty sequence.
 */
using System.Collections.Generic;
using GameUpdateService.Updaters.Lineage1.Exceptions;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1UpdateResult
    {
        public L1UpdateResult(L1ResultState result, IEnumerable<L1UpdateException> exceptions)
        {
            Exceptions = exceptions;
            State = result;
        }

        public IEnumerable<L1UpdateException> Exceptions { get; }

        public L1ResultState State { get; }
    }
}
