// The host stand-in hands new nodes the services of the last host created (ProcessingServices.Current),
// so test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
