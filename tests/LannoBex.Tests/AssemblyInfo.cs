using Xunit;

// The parts share static caches, the registry and the Data folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
