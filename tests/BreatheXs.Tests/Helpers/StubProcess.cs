/*
 * Starts a stub as a dotnet process on a free loopback port and blocks until that port accepts a
 * connection, so callers can use Port as soon as the constructor returns. The stub's dll is looked
 * up under the repository root, in the same build configuration the tests run in. Dispose kills
 * the process along with its children.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace BreatheXs.Tests.Helpers;

/// <summary>
/// Runs one of the stand-ins from stubs/ (built beside the tests) as a process on a free loopback port.
/// </summary>
public sealed class StubProcess : IDisposable
{
    private readonly Process _process;

    public int Port { get; }

    public StubProcess(string stub, Func<int, string> arguments)
    {
        Port = FreePort();
        // The test output folder is bin/<config>/<framework>, so its parent's name is the
        // configuration, such as Debug.
        string config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        string dll = Path.Combine(RepositoryRoot, "stubs", stub, "bin", config, "net10.0", stub + ".dll");
        var startInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" {arguments(Port)}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        _process = Process.Start(startInfo)!;
        // Both output streams are read and discarded so the child never blocks on a full pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        WaitForPort();
    }

    public static string RepositoryRoot
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder until the folder holding BreatheXs.sln is
            // found.
            while (!File.Exists(Path.Combine(dir.FullName, "BreatheXs.sln")))
                dir = dir.Parent!;
            return dir.FullName;
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void WaitForPort()
    {
        // Up to 300 tries 100 ms apart, about thirty seconds, giving up early if the process has
        // already exited.
        for (int i = 0; i < 300; i++)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, Port);
                return;
            }
            catch (SocketException)
            {
                if (_process.HasExited)
                    break;
                Thread.Sleep(100);
            }
        }
        throw new InvalidOperationException($"The stand-in did not start on port {Port}.");
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, not just the dotnet host.
        if (!_process.HasExited)
            _process.Kill(true);
        _process.Dispose();
    }
}
