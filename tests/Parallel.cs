// The tests drive WinForms windows and message boxes of one process and share the library's data file: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
