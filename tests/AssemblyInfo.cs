// The engine stand-in is static: test classes must not run at the same time.
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
