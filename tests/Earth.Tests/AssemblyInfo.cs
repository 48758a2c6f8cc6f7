using Xunit;

// The engine stand-in is one process-wide world (its frame loop, objects and time): tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
