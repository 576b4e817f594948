/*
 * Starts a program after an optional delay and an optional wait for a named process to exit. Any
 * invalid argument or launch failure is written to standard error and ends the run.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Launcher
{
    class Program
    {
        static void Main(String[] args)
        {
            CommandLineParameters parameters = new CommandLineParameters();

            try
            {
                parameters.Load();

                Thread.Sleep(parameters.Delay);

                int waitCounter = 0;
                // Waits while a process named by the await value (such as XPlan) still runs.
                if (!String.IsNullOrEmpty(parameters.Await))
                {
                    while (Process.GetProcessesByName(parameters.Await).Length > 0)
                    {
                        Thread.Sleep(100);
                        waitCounter++;
                        // Polls every 100 ms and returns without launching once the count passes
                        // AwaitTimeout / 100; with the default 5000 that is after 51 polls, about
                        // 5.1 s.
                        if (waitCounter > (parameters.AwaitTimeout / 100)) return;
                    }
                }

                new Process
                {
                    StartInfo =
                    {
                        WindowStyle = ProcessWindowStyle.Normal,
                        FileName = parameters.FilePath
                    }
                }.Start();

            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception.Message);
            }
        }
    }
}
