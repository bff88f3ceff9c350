using Xunit;

// The program keeps its data, texts and forms in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
