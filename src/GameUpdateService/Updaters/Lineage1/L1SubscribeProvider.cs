/*
 * Read-only lookup from phase to subscriber. With the Dictionary built by L1SubscribeConfigurator,
 * asking for an unregistered phase throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace GameUpdateService.Updaters.Lineage1
{
    internal class L1SubscribeProvider : IL1SubscribeProvider
    {
        private readonly IDictionary<L1UpdatePhase, IL1Subscriber> _Subscribers;

        public L1SubscribeProvider(IDictionary<L1UpdatePhase, IL1Subscriber> subscribers)
        {
            _Subscribers = subscribers;
        }

        public IL1Subscriber GetSubscriber(L1UpdatePhase phase)
        {
            return _Subscribers[phase];
        }
    }
}
