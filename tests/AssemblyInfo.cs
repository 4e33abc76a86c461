using Xunit;

// The Realm stand-in reads REALM_DATA_DIR and the app keeps statics: no two tests at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
