global using Microsoft.Maui.Controls;
global using Xunit;

// MAUI and the Essentials keep static state, so one app runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
