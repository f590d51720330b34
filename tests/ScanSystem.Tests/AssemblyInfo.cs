// The device stand-ins bind fixed loopback ports (the UDP models share 2368/2369): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
