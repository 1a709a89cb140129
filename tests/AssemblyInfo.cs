// The tests share Serilog's static logger, the log entries and the local servers, so they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
