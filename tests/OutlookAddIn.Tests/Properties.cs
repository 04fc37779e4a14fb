// The registry stand-in's folder is set per test in the process's environment.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
