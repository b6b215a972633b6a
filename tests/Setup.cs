using Xunit;

// The engine stand-in is one world per process, as Unity is: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
