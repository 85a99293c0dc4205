/*
 * Applies pending updates to the MFService Windows service by copying files from an Updates folder
 * beside the executable into the executable's own folder. When that folder holds files, it stops
 * the service with sc and polls sc query once a second until the output no longer shows
 * STOP_PENDING. It then waits five more seconds, copies each file and starts the service again,
 * running every command through cmd.exe without a window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MFServiceUpdater
{
    class Program
    {
        static void Main(string[] args)
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            string updatesPath = Path.Combine(path, "Updates");
            if (Directory.Exists(updatesPath))
            {
                Console.WriteLine("Dir exists");
                DirectoryInfo d = new DirectoryInfo(updatesPath);
                // Only top-level files match, so subfolders of Updates are ignored.
                FileInfo[] Files = d.GetFiles("*.*");
                Console.WriteLine(Files.Length);
                if (Files.Length > 0)
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.CreateNoWindow = true;
                        p.StartInfo.FileName = "cmd.exe";
                        p.StartInfo.Arguments = "/c sc stop MFService";
                        p.Start();
                        p.WaitForExit();
                    }
                    string state;
                    do
                    {
                        // The sleep comes before each query so the stop request has time to take
                        // effect; any output lacking STOP_PENDING ends the loop, including the
                        // output for a missing or already stopped service.
                        Thread.Sleep(1000);
                        using (Process p = new Process())
                        {
                            p.StartInfo.UseShellExecute = false;
                            p.StartInfo.CreateNoWindow = true;
                            p.StartInfo.RedirectStandardOutput = true;
                            p.StartInfo.FileName = "cmd.exe";
                            p.StartInfo.Arguments = "/c sc query MFService";
                            p.Start();
                            // Output is read fully before WaitForExit, because a full redirected
                            // pipe could otherwise block both processes.
                            state = p.StandardOutput.ReadToEnd();
                            p.WaitForExit();
                        }
                    } while (state.Contains("STOP_PENDING"));
                }
                // This is also reached with an empty Updates folder, so the service is still
                // started then.
                Console.WriteLine("Sleeping");
                Thread.Sleep(5000);
                Console.WriteLine("Updating");
                foreach (FileInfo file in Files)
                {
                    try
                    {
                        string sourceFile = file.FullName;
                        string destFile = Path.Combine(path, Path.GetFileName(sourceFile));
                        // Existing files are overwritten, and a failed copy is only logged so the
                        // remaining files are still copied.
                        File.Copy(sourceFile, destFile, true);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                }
                using (Process p = new Process())
                {
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.FileName = "cmd.exe";
                    // The start command is not waited on.
                    p.StartInfo.Arguments = "/c sc start MFService";
                    p.Start();
                }

                Console.WriteLine("Update Finished");
            }
            else
            {
                Console.WriteLine("Dir does not exists");
            }
        }
    }
}
