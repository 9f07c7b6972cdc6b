using Xunit;

// Some tests change the current directory, which the program uses as its working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
