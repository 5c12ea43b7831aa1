using Xunit;

// The library keeps static state (GameSpecificConnector, TypesManager, the stand-in engine's frame loop,
// the current directory for mods), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
