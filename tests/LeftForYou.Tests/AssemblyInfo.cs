// MAUI and the Essentials keep static state, so one app runs at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
