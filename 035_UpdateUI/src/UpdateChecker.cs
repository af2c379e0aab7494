/*
 * Uses the Squirrel update manager to check for, download and apply releases, to restart the
 * program and to fully uninstall it. UpdateCheck and Uninstall first look for Update.exe one
 * folder above the running executable, and act only if the manager reports an installed app. A
 * copy run outside that layout does nothing. UpdateCheck reports status text and stage progress
 * through the caller's callbacks. It returns true only after releases were applied; any other
 * result, including an exception, gives false.
 */
using Squirrel;
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Threading.Tasks;
using ObvoTia.Helpers;
using RalreTra.ErrorLogger;
using System.Linq;
using System.Text;

namespace UpdateUI
{
    public class UpdateChecker
    {
        public static async Task<bool> UpdateCheck(string updateUrl, Action<string> message, Action<int> progress, string clickOnceAppName = null)
        {
            try
            {
                // GetEntryAssembly can return null, so the executing assembly's location is used
                // in that case.
                string execDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
                FileInfo updateFile = new FileInfo(Path.Combine(execDirectory, "..\\Update.exe"));
                if (updateFile.Exists)
                {
                    message.Invoke("Checking for Internet Connection");
                    if (ConnectionChecker.IsConnectedToInternet())
                    {
                        Uri uri = new Uri(updateUrl);
                        // Only the scheme, host and port are tested, so a reachable host with a
                        // wrong path still goes on to the update manager.
                        if (ConnectionChecker.IsConnectedToInternet(uri.GetLeftPart(UriPartial.Authority)))
                        {
                            using (UpdateManager um = new UpdateManager(updateUrl))
                            {
                                if (um.IsInstalledApp)
                                {
                                    
                                    message.Invoke("Checking for Updates...");
                                    // Before each stage the bar is reset to 0, and the same
                                    // callback is passed to the next manager call.
                                    progress.Invoke(0);
                                    UpdateInfo ui = await um.CheckForUpdate(false, progress);
                                    // If no releases are pending, the code falls through to return
                                    // false, the same result as having no connection or no
                                    // installed app.
                                    if (ui.ReleasesToApply.Any())
                                    {
                                        message.Invoke("Downloading Updates...");
                                        progress.Invoke(0);
                                        await um.DownloadReleases(ui.ReleasesToApply, progress);
                                        message.Invoke("Installing Updates...");
                                        progress.Invoke(0);
                                        await um.ApplyReleases(ui, progress);

                                        message.Invoke("Updates Installed Please Restart Application");
                                        
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and shown, then treated as "no update", so the caller goes
                // on starting the software.
                ErrorLogHelper.RecordError(ex);
                message.Invoke("Error checking for updates. Starting software.");
            }
            return false;
        }

        public static void RestartApp()
        {
            UpdateManager.RestartApp();
        }

        public static void RestartApp(StartupEventArgs args)
        {
            StringBuilder s = new StringBuilder();
            // The startup arguments are joined with spaces and keep a trailing space: arguments a
            // and b give "a b ", and no arguments give an empty string.
            foreach (string arg in args.Args)
            {
                s.Append(arg);
                s.Append(" ");
            }
            UpdateManager.RestartApp(null, s.ToString());
        }

        public static void Uninstall(string updateUrl)
        {
            string execDirectory = Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            FileInfo updateFile = new FileInfo(Path.Combine(execDirectory, "..\\Update.exe"));
            if (updateFile.Exists)
            {
                using (UpdateManager um = new UpdateManager(updateUrl))
                {
                    if (um.IsInstalledApp)
                    {
                        // The asynchronous uninstall runs on a pool thread and this call waits for
                        // it. A caller on the UI thread is blocked until the uninstall finishes,
                        // but the awaited work never needs that thread.
                        Task.Run(() => um.FullUninstall()).GetAwaiter().GetResult();
                    }
                }
            }
        }
    }
}
