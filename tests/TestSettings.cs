// Several tests time replies on loopback sockets and threads: run them one at a time, not competing for the CPU.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
