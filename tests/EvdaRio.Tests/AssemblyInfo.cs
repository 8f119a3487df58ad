using Xunit;

// The tests share ATrace, the registry, port 52325 and the multicast port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
