using Xunit;

// The game keeps statics, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
