using Xunit;

// The tests share the registry, the servers and the providers' process-wide caches: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
