using Xunit;

// The program keeps its state in one ApplicationManager and one serial line, so the tests run
// one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
