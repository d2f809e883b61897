using Xunit;

// The stand-in servers, the registry and US4GameInfoStream's request list are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
