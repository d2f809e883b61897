using Xunit;

// The stand-in servers and the registry are shared: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
