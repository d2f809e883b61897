using System;

namespace GameUpdateService.Updaters.Lineage1
{
    public static class L1UpdatePhaseExtension
    {
        /// <summary>
        /// Advances to the next phase by numeric value; values past Optimizing throw.
        /// </summary>
        public static L1UpdatePhase NextPhase(this L1UpdatePhase phase)
        {
            var next = (int)phase + 1;

            if (next > (int)L1UpdatePhase.Optimizing)
            {
                throw new InvalidOperationException($"지원하지 않는 {nameof(L1UpdatePhase)} 타입입니다.");
            }

            return (L1UpdatePhase)next;
        }
    }
}
