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
                // Only the presence of an await value matters. Its text is not used.
                if (!String.IsNullOrEmpty(parameters.Await))
                {
                    String processName = Process.GetCurrentProcess().ProcessName;
                    // The count includes this process, so more than one means another copy is
                    // still running.
                    while (Process.GetProcessesByName(processName).Length > 1)
                    {
                        Thread.Sleep(100);
                        waitCounter++;
                        // Polls every 100 ms. With the default 5000, it gives up after 51 polls
                        // without starting anything.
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
            catch (Exception) { }
        }
    }
}
