// The app and SecureStorage are process-wide: the test classes run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
