/*
 * Collects one subscriber per update phase and builds the lookup that the manager queries while an
 * update runs.
 */
using System.Collections.Generic;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1SubscribeConfigurator
    {
        internal IDictionary<L1UpdatePhase, IL1Subscriber> Subscribers { get; } =
            new Dictionary<L1UpdatePhase, IL1Subscriber>();

        public void AddStateHandler(L1UpdatePhase phase, IL1Subscriber subscriber)
        {
            // A later registration for the same phase replaces the earlier one.
            if (Subscribers.ContainsKey(phase))
            {
                Subscribers[phase] = subscriber;

                return;
            }

            Subscribers.Add(phase, subscriber);
        }

        public IL1SubscribeProvider Build()
        {
            // The provider receives this same dictionary, not a copy.
            return new L1SubscribeProvider(Subscribers);
        }
    }
}
