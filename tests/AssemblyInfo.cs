// The engine stand-in is one static world, so the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
