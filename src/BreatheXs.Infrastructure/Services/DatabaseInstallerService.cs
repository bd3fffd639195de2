/*
 * Installs the MongoDB server: on macOS through Homebrew, and on Windows by downloading an MSI
 * with curl and running msiexec. Progress is published as text messages on the message hub. On
 * Windows, download and install are separate public steps. WindowsDownloadDatabaseAsync writes the
 * MSI to a fixed ProgramData path, and WindowsInstallDatabase refuses to continue unless that file
 * exists and is non-empty, so the download has to run first. CliWrap commands go through
 * ExecuteCommandAsync, which relays every process event to the logger and the hub. msiexec runs
 * through RunProcess instead, and only its standard output is published. Success is judged by what
 * is left on disk, not by exit codes.
 */
using BreatheXs.Core.Services;
using CliWrap;
using CliWrap.EventStream;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace BreatheXs.Infrastructure.Services;

public class DatabaseInstallerService : IDatabaseInstallerService
{
    private readonly ILogger<DatabaseInstallerService> _logger;
    private readonly IMessageHub _messageHub;

    /// <summary>
    /// The msiexec argument string in InstallMongoDbMsi repeats this path literally, so changing it
    /// here also requires changing it there.
    /// </summary>
    private const string DownloadedDatabaseFile = @"C:\ProgramData\BreatheXS\mongodb.msi";
    private const string MongoDbWindowsPath = @"C:\Program Files\MongoDB";
    /// <summary>
    /// Homebrew installs under /usr/local on Intel Macs and under /opt/homebrew on Apple Silicon,
    /// so the install check accepts the config file at either location.
    /// </summary>
    private const string MongoDbMacIntelPath = "/usr/local/etc/mongod.conf";
    private const string MongoDbMacAppleSiliconPath = "/opt/homebrew/etc/mongod.conf";

    public DatabaseInstallerService(IMessageHub messageHub, ILogger<DatabaseInstallerService> logger)
    {
        _logger = logger;
        _messageHub = messageHub;
    }

    public async Task<bool> MacInstallDatabaseAsync()
    {
        try
        {
            // The tools may be installed already, and xcode-select then exits with a non-zero code.
            Command command = Cli.Wrap("xcode-select")
                                 .WithArguments(["--install"])
                                 .WithValidation(CommandResultValidation.None);

            await ExecuteCommandAsync(command);                                 

            // Unlike the first command, this and the following commands keep CliWrap's default
            // result validation. A non-zero exit is therefore expected to surface as an exception,
            // which the catch below turns into false.
            command = Cli.Wrap("/bin/bash")
                         .WithArguments(["-c", "/bin/bash -c \"$(curl -fsSL https://raw.githubusercontent.com/Homebrew/install/HEAD/install.sh)\""]);

            await ExecuteCommandAsync(command);

            command = Cli.Wrap("brew")
                         .WithArguments(["tap", "mongodb/brew"]);

            await ExecuteCommandAsync(command);

            command = Cli.Wrap("brew")
                         .WithArguments(["install", "mongodb-community@8.2"]);

            await ExecuteCommandAsync(command);

            command = Cli.Wrap("brew")
                         .WithArguments(["services", "start", "mongodb-community@8.2"]);

            await ExecuteCommandAsync(command);

            // Success means a mongod.conf exists under either Homebrew prefix, regardless of what
            // the commands printed.
            return IsMongoDbInstalledOnMac();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(MacInstallDatabaseAsync));
            return false;
        }
    }

    public async Task<bool> WindowsDownloadDatabaseAsync()
    {
        try
        {
            _messageHub.Publish("Starting database download process, please wait...");

            // Removing any earlier download keeps IsDownloadDatabaseFileValid from passing on a
            // stale file when this curl run writes nothing.
            if (File.Exists(DownloadedDatabaseFile))
            {
                _messageHub.Publish("Deleting old database download.");
                File.Delete(DownloadedDatabaseFile);               
            }

            _messageHub.Publish("Attempting database download, please wait...");

            // -f makes curl exit non-zero on an HTTP error instead of saving the error page as the
            // MSI.
            Command command = Cli.Wrap("curl")
                                 .WithArguments(["-f", "-o", DownloadedDatabaseFile, "https://fastdl.mongodb.org/windows/mongodb-windows-x86_64-8.2.5-signed.msi"]);

            await ExecuteCommandAsync(command);

            // Validity only means the file exists and is longer than zero bytes. For example, a
            // 0-byte file left by a failed transfer gives false, but a truncated download still
            // passes.
            if (!IsDownloadDatabaseFileValid())
            {
                _messageHub.Publish("The database could not be found, please download it manually.");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(WindowsDownloadDatabaseAsync));
            return false;
        }
    }

    public bool WindowsInstallDatabase()
    {
        try
        {
            // Precondition: the MSI must already have been fetched by
            // WindowsDownloadDatabaseAsync.
            if (!IsDownloadDatabaseFileValid())
            {
                _messageHub.Publish("The database could not be found, please download it manually.");
                return false;
            }

            _messageHub.Publish("Attempting to install the database, please wait...");

            // The bool returned here is not used; the outcome is decided solely by the folder
            // check on the next line.
            InstallMongoDbMsi();

            return IsMongoDbInstalledOnWindows();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(WindowsInstallDatabase));
            return false;
        }
    }

    private async Task ExecuteCommandAsync(Command? cmd)
    {
        try
        {
            // A null command throws here, is logged by the catch and is rethrown to the caller.
            ArgumentNullException.ThrowIfNull(cmd);

            // ListenAsync yields events while the process runs, and the loop ends after the
            // process has exited.
            await foreach (CommandEvent cmdEvent in cmd.ListenAsync())
            {
                switch (cmdEvent)
                {
                    case StartedCommandEvent started:
                        _logger.LogInformation("Process Started. PID: {ProcessId}", started.ProcessId);
                        _messageHub.Publish($"Process Started. PID: {started.ProcessId}");
                        break;

                    case StandardOutputCommandEvent stdOut:
                        _logger.LogInformation("OUT> {Text}", stdOut.Text);
                        _messageHub.Publish($"> {stdOut.Text}");
                        break;

                    case StandardErrorCommandEvent stdErr:
                        // Standard error is logged at information level and published with the
                        // same "> " prefix as standard output, so hub listeners see both streams
                        // mixed together.
                        _logger.LogInformation("ERR> {Text}", stdErr.Text);
                        _messageHub.Publish($"> {stdErr.Text}");
                        break;

                    case ExitedCommandEvent exited:
                        _logger.LogInformation("Process exited. Code: {ExitCode}", exited.ExitCode);
                        _messageHub.Publish($"Process exited. Code: {exited.ExitCode}");
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(ExecuteCommandAsync));
            // Rethrowing lets the public install methods catch the failure and return false.
            throw;
        }
    }

    public bool InstallMongoDbMsi()
    {
        try
        {
            // ADDLOCAL selects only the server service and router features,
            // SHOULD_INSTALL_COMPASS=0 skips the GUI tool, and /qb runs msiexec with a basic
            // progress UI and no prompts.
            string output = RunProcess(
                "msiexec.exe",
                @"/i C:\ProgramData\BreatheXS\mongodb.msi ADDLOCAL=""ServerService,Router"" SHOULD_INSTALL_COMPASS=""0"" /qb");

            _messageHub.Publish(output);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(RunProcess));
            return false;
        }
    }

    private bool IsDownloadDatabaseFileValid()
    {
        if (File.Exists(DownloadedDatabaseFile))
        {
            FileInfo info = new FileInfo(DownloadedDatabaseFile);
            long fileSizeInBytes = info.Length;
            if (fileSizeInBytes > 0)
            {
                _messageHub.Publish("The database has been downloaded successfully.");
                return true;
            }
        }

        _messageHub.Publish("The database failed to downloaded.");
        return false;
    }

    /// <summary>
    /// Any existing folder at this path counts as installed, including one left by an earlier
    /// install.
    /// </summary>
    private bool IsMongoDbInstalledOnWindows()
    {
        if (Directory.Exists(MongoDbWindowsPath))
        {
            _messageHub.Publish("The database has been installed successfully.");
            return true;
        }

        _messageHub.Publish("The database has not been installed.");
        return false;
    }

    private bool IsMongoDbInstalledOnMac()
    {
        if (File.Exists(MongoDbMacIntelPath) || File.Exists(MongoDbMacAppleSiliconPath))
        {
            _messageHub.Publish("The database has been installed successfully.");
            return true;
        }

        _messageHub.Publish("The database has not been installed.");
        return false;
    }

    /// <summary>
    /// Runs a process
    /// </summary>
    /// <param name="fileName">Name of process to run</param>
    /// <param name="arguments">Any arguments</param>
    /// <returns>Output from the process</returns>
    public string RunProcess(string fileName, string arguments)
    {
        try
        {
            using Process? process = Process.Start(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                UseShellExecute = false
            });

            // Process.Start can return null, for example when no new process is started. In that
            // case a message string is returned instead of throwing, and callers publish it like
            // normal output.
            if (process is not null)
            {
                // Output is read only after the process exits, as a single string.
                process.WaitForExit();
                return process.StandardOutput.ReadToEnd();
            }

            return "Error running the process " + fileName;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(RunProcess));
            throw;
        }
    }
}
