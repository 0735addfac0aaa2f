/*
 * Runs the test assembly with xUnit's AssemblyRunner in the current process and prints each
 * passed, failed or errored test as it finishes. It waits for the completion event and then for
 * the runner to become idle, prints the totals and returns 0 only when at least one test passed
 * and none failed.
 */
using System;
using System.Threading;
using Xunit.Runners;

namespace EMSLog.Tests
{
    /// <summary>
    /// Runs this assembly's tests in this process, so that LogConfig finds EMSLog.dll.config
    /// beside this exe, and ends with a line "N passed, N failed".
    /// </summary>
    static class Program
    {
        static int Main()
        {
            int passed = 0, failed = 0;
            ManualResetEvent finished = new ManualResetEvent(false);
            // WithoutAppDomain runs the tests in this AppDomain, so Application.StartupPath and
            // LogConfig see this exe's directory.
            using (AssemblyRunner runner = AssemblyRunner.WithoutAppDomain(typeof(Program).Assembly.Location))
            {
                runner.OnTestPassed = info =>
                {
                    Interlocked.Increment(ref passed);
                    Console.WriteLine("passed " + info.TestDisplayName);
                };
                runner.OnTestFailed = info =>
                {
                    Interlocked.Increment(ref failed);
                    Console.WriteLine("FAILED " + info.TestDisplayName + ": " + info.ExceptionMessage + "\n" + info.ExceptionStackTrace);
                };
                runner.OnErrorMessage = info =>
                {
                    // A runner error outside any single test still counts as a failure, so the
                    // exit code can't be 0.
                    Interlocked.Increment(ref failed);
                    Console.WriteLine("ERROR " + info.ExceptionMessage + "\n" + info.ExceptionStackTrace);
                };
                runner.OnExecutionComplete = info => finished.Set();
                // Tests run one at a time; they share the settings file, the database and
                // LogConfig's cached instance.
                runner.Start(parallel: false);
                finished.WaitOne();
                // Completion is signalled before the runner is back to Idle, and disposing a
                // runner that is still busy throws, so this loop waits for Idle.
                while (runner.Status != AssemblyRunnerStatus.Idle)
                {
                    Thread.Sleep(100);
                }
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            // A run where no test passed, for example because none were found, also returns 1.
            return failed == 0 && passed > 0 ? 0 : 1;
        }
    }
}
