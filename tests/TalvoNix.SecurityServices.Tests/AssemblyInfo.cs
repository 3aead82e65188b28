using Xunit;

// The repositories are process-wide singletons used from one (GUI) thread, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
