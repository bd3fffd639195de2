/*
 * Works out, once per process in the static constructor, where the application keeps its folder,
 * log, data directory, database, licence files and settings on the current operating system.
 * Windows uses the machine-wide CommonApplicationData folder with backslash separators, while
 * macOS and Linux use the per-user LocalApplicationData folder with forward slashes. So on Windows
 * all users share one database and settings file, and elsewhere each user has their own. The
 * fields are static readonly, so they are fixed from first use of the class onward. The
 * constructor also creates the application folder and its Data subfolder before any path is read.
 */
using System.Runtime.InteropServices;

namespace BreatheXs.Core.Models;

public static class MultiPlatform
{
    public const string AppName = "BreatheXS";
    public static readonly string LicensePath;
    public static readonly string LicenseKeyPath;
    public static readonly string SettingsPath;
    public static readonly string DataFilePath;
    public static readonly string DatabaseFilePath;
    public static readonly string FolderPath;
    public static readonly string LogFilePath;
    public static readonly string OperatingSystem;

    static MultiPlatform()
    {
        // Every field starts empty, so a platform that matches none of the checks below leaves
        // empty strings rather than nulls.
        LicensePath = string.Empty;
        LicenseKeyPath = string.Empty;
        SettingsPath = string.Empty;
        DataFilePath = string.Empty;
        DatabaseFilePath = string.Empty;
        FolderPath = string.Empty;
        LogFilePath = string.Empty;
        OperatingSystem = string.Empty;
        // These are three separate if blocks, not else-if; a runtime reports only one of these
        // platforms, so their order does not change the result.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            OperatingSystem = OSPlatform.Windows.ToString();
            // The paths are built by joining strings; with CommonApplicationData at C:\ProgramData
            // this gives C:\ProgramData\BreatheXS\, and the trailing separator lets file names be
            // appended directly.
            FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\";
            LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\log.txt";
            DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\Data\";
            // The database file is named after AppName, which gives BreatheXS.db inside the
            // application folder.
            DatabaseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\" + AppName + ".db";
            // Two separate licence files sit in the same folder: one with the .skm extension at
            // LicensePath and a JSON file at LicenseKeyPath.
            LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\licensekey.skm";
            LicenseKeyPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\licensekey.json";
            SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + AppName + @"\settings.json";
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            OperatingSystem = OSPlatform.OSX.ToString();
            // LocalApplicationData is per user, so each user on macOS and Linux gets a separate
            // folder.
            FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/";
            LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/log.txt";
            DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/";
            DatabaseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/" + AppName + ".db";
            LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/licensekey.skm";
            LicenseKeyPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/licensekey.json";
            SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/settings.json";

        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            OperatingSystem = OSPlatform.Linux.ToString();
            FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/";
            LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/log.txt";
            DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/";
            DatabaseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/" + AppName + ".db";
            LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/licensekey.skm";
            LicenseKeyPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/licensekey.json";
            SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/settings.json";
        }

        // CreateDirectory does nothing when the folder already exists, so running it each time the
        // class is first used never fails because the folders are already there.
        Directory.CreateDirectory(FolderPath);
        Directory.CreateDirectory(DataFilePath);
    }
}
