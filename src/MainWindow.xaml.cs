/*
 * Runs an unattended update as soon as the window loads. It asks the running main application to
 * close, reads the installer path from the current user's registry, launches the installer
 * elevated and waits for it, then reports the result and exits. The closing and installing steps
 * run on thread-pool threads, so status and progress are pushed to the UI through the dispatcher.
 * On success the installer file is deleted and the stored path is cleared, so the next run finds
 * no update.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Microsoft.Win32;

namespace C3Updater;
public partial class MainWindow : Window
{

    static string msiDownloadLocation = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
      "QUALETRO", "Cockpit3",  "newVersion");
    /// <summary>
    /// This subkey is shared by all registry access: the update path is read from and written to
    /// HKCU, while the tablet-warning flag is read from HKLM.
    /// </summary>
    static string registryRoot = @"SOFTWARE\QUALETRO\Cockpit3";
    public MainWindow()
    {
        InitializeComponent();
        // Starting from Loaded instead of the constructor lets the window render before the status
        // text and progress bar change.
        Loaded += MainWindow_Loaded;
    }
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
        StartUpdateProcess();
    }
    private async void StartUpdateProcess()
    {
        try
        {
            // Step 1: Close the Main Application
            UpdateStatus("Closing main application...");
            UpdateProgressBar(25);
            // This runs off the UI thread because the wait can block for up to two minutes per
            // process. A timeout throws, which skips the installation and ends in the catch below.
            await Task.Run(CloseMainApplication);

            // Step 2: Locate the MSI file
            UpdateStatus("Locating update package...");
            UpdateProgressBar(50);
            // If no path is stored or the file is missing, this call shows a message and
            // terminates the process, so the later steps only run with an existing file.
            var installerFilePath = GetInstallerFilePath();

            // Step 3: Start the MSI installation process
            UpdateStatus("Starting update...");
            UpdateProgressBar(75);
            var exitCode = await Task.Run(() => InstallUpdate(installerFilePath));

            // Step 4: Finish update
            UpdateStatus("Update completed.");
            UpdateProgressBar(100);

            // Windows Installer uses 0, 1641 and 3010 for success: plain, reboot initiated and
            // reboot required. The pattern binds before &&, so success also requires the installed
            // executable to exist at its fixed path.
            if (exitCode is 0 or 1641 or 3010 && System.IO.File.Exists(@"C:\Program Files\QUALETRO\Cockpit3\Cockpit3.exe"))
            {
                try
                {
                    // Deleting the file and clearing the registry value share one try, so a failed
                    // delete leaves the stored path in place.
                    System.IO.File.Delete(installerFilePath);
                    MainWindow.WriteRegistryString(registryRoot, "updatePath", "");
                    Console.WriteLine("MSI file deleted successfully.");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error deleting MSI file: " + ex.Message);
                }
                // Step 5: Notify User and Close the Updater
                ShowMessageAndExit("BetrSign®COCKPIT was successfully updated.", "BetrSign®COCKPIT Update");
            }
            else
            {
                ShowMessageAndExit("BetrSign®COCKPIT update failed. Please check log file in C:\\ProgramData\\QUALETRO\\Cockpit3\\newVersion for details.", "BetrSign®COCKPIT Update");
            }
        }
        catch (Exception ex)
        {
            UpdateStatus($"Error: {ex.Message}");
        }
    }
    private void UpdateStatus(string message) =>
        Dispatcher.Invoke(() => StatusText.Text = message);
    private void CloseMainApplication()
    {
        // Processes with this name are asked to close one after another. A process without a main
        // window gets no close request and so runs into the full wait.
        foreach (var process in Process.GetProcessesByName("Cockpit3"))
        {
            process.CloseMainWindow();
            if (!process.WaitForExit(TimeSpan.FromMinutes(2)))
            {
                throw new TimeoutException("BetrSign®COCKPIT did not close.");
            }
        }
    }
    private int InstallUpdate(string installerPath)
    {
        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        // Only the exact string "1" adds the property. A missing value or any other value leaves
        // prop empty.
        string values = ReadRegistryString(Registry.LocalMachine, registryRoot, "DISABLE_WTABLET_WARNING");
        string prop = "";
        if ("1".Equals(values))
        {
            prop = "DISABLE_WTABLET_WARNING=1";
        }
        // The log lives in a per-user folder under common application data, and the timestamp
        // makes the name distinct for each second.
        var logPath = Path.Combine(
       Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "QUALETRO", "Cockpit3", Environment.UserName, "Logs",
            $"cockpit3_install_{timestamp}.log");
        ProcessStartInfo psi;
        // The extension is lowercased first, so "Setup.MSI" still takes the msiexec branch.
        var ext = Path.GetExtension(installerPath).ToLowerInvariant();
        if (ext == ".msi")
        {
            psi = new ProcessStartInfo
            {
                FileName = "msiexec",
                Arguments = $"/i \"{installerPath}\" /qb {prop} /l*v \"{logPath}\"",
                UseShellExecute = true,
                Verb = "runas"
            };
        }
        else if (ext == ".exe")
        {
            psi = new ProcessStartInfo
            {
                FileName = installerPath,
                Arguments = prop + " /passive /log \"" + logPath + "\"",
                UseShellExecute = true,
                Verb = "runas"
            };
        }
        else
        {
            throw new InvalidOperationException("Unsupported installer type: " + ext);
        }
        var process = Process.Start(psi);
        process!.WaitForExit();
        return process.ExitCode;
    }
    private string GetInstallerFilePath()
    {
        string installerFilePath = MainWindow.ReadRegistryString(Registry.CurrentUser, registryRoot, "updatePath");
        if (string.IsNullOrEmpty(installerFilePath))
        {
            ShowMessageAndExit("No update available.", "BetrSign®COCKPIT Update Failed");
        }
        if (File.Exists(installerFilePath)) return installerFilePath;
        else
        {
            // If the file does not exist, show an error message
            ShowMessageAndExit($"The file '{installerFilePath}' does not exist.", "BetrSign®COCKPIT Update Failed");
        }
        // Reached only in theory, because ShowMessageAndExit ends the process before returning.
        return installerFilePath;
    }
    private void UpdateProgressBar(int value) =>
        Dispatcher.Invoke(() => ProgressBar.Value = value);
    private void ShowMessageAndExit(string message, string caption)
    {
        MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        Application.Current.Shutdown();
        // The process exits with code 0 even after a failure message.
        Environment.Exit(0);
    }
    /// <summary>
    /// Returns null when the subkey or value is missing or when the value is not a string, such as
    /// a DWORD. Exceptions propagate to the caller.
    /// </summary>
    public static string ReadRegistryString(RegistryKey regKey, string registryPath, string keyName)
    {
        try
        {
            using (RegistryKey tmpkey = regKey.OpenSubKey(registryPath))
            {
                if (tmpkey != null)
                {
                    Object o = tmpkey.GetValue(keyName);
                    if (o != null && o is String)
                    {
                        return (String)o;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        return null;
    }
    public static bool WriteRegistryString(string registryPath, string keyName, string value)
    {
        RegistryKey key = Registry.CurrentUser;
        try
        {
            // The subkey is opened writable and created only when absent, so the other values in
            // an existing key are kept.
            using (RegistryKey tmpkey = key.OpenSubKey(registryPath, true))
            {
                if (tmpkey == null)
                {
                    using (RegistryKey newkey = key.CreateSubKey(registryPath))
                    {
                        newkey.SetValue(keyName, value);
                    }
                }
                else
                {
                    tmpkey.SetValue(keyName, value);
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
        return true;
    }
}
