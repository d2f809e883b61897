/*
 * Declares a lookup that returns the subscriber for a given update phase.
 */
namespace GameUpdateService.Updaters.Lineage1
{
    internal interface IL1SubscribeProvider
    {
        IL1Subscriber GetSubscriber(L1UpdatePhase phase);
    }
}
