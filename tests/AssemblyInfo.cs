using Xunit;

// Tests host the product's services at their fixed local addresses: one test class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
