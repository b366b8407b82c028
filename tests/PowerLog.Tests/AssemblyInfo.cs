using Xunit;

// The DAQ engine's actors are shared parts of the one DI locator: tests that drive them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
