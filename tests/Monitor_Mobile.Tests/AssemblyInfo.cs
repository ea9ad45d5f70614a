// The app keeps process-wide state (Application.Current, platform services, dTags), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
