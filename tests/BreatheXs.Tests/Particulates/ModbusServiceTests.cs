/*
 * Runs ModbusService against one AirXsDevice process reached over TCP and, through a pair of
 * linked pseudo-terminals made by socat, over serial RTU. The fixture makes a temporary folder,
 * starts socat with a link in it for each end, waits for both links, and starts the device on one
 * end at 19200 baud with even parity. The tests then use the other end, or the device's TCP port.
 * Dispose undoes these steps in reverse and deletes the folder.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Net.NetworkInformation;
using BreatheXs.Tests.Helpers;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Particulates;

/// <summary>One monitor stand-in serving Modbus TCP and, through a socat pty pair, Modbus RTU.</summary>
public sealed class SerialDeviceFixture : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("airxs-rtu-").FullName;
    private readonly Process _socat;

    public string ComPort => Path.Combine(_folder, "master");
    public StubProcess Device { get; }
    public ServiceProvider Services { get; } = DeviceServices.Build();

    public SerialDeviceFixture()
    {
        string devicePort = Path.Combine(_folder, "device");
        _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ComPort} pty,raw,echo=0,link={devicePort}") { RedirectStandardError = true })!;
        // An empty handler with BeginErrorReadLine keeps reading the redirected error stream, so
        // socat never stalls on a full pipe.
        _socat.ErrorDataReceived += (_, _) => { };
        _socat.BeginErrorReadLine();
        try
        {
            // Waits at most 100 × 50 ms = 5 s for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(ComPort) && File.Exists(devicePort)); i++)
                Thread.Sleep(50);
            Device = new StubProcess("AirXsDevice", port => $"--port {port} --rtu {devicePort} --baud 19200 --parity even --serial AX12345 --firmware 1.2.2 --byteorder 3");
        }
        catch
        {
            // When the device fails to start, Dispose still stops socat and removes the folder;
            // Device can be null there, hence the null check in Dispose.
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        Services.Dispose();
        Device?.Dispose();
        if (!_socat.HasExited)
            _socat.Kill();
        _socat.Dispose();
        Directory.Delete(_folder, true);
    }
}

public class ModbusServiceTests(SerialDeviceFixture fixture) : IClassFixture<SerialDeviceFixture>
{
    private readonly IModbusService _modbus = fixture.Services.GetRequiredService<IModbusService>();

    [Fact]
    public async Task RefusesToReadOrWriteAnOfflineDevice()
    {
        // A Comms given only an IP and port, without the constructor's slave id, must be treated
        // as offline: both reads give null and the write gives false, with no exception.
        var offline = new Comms { IP = "127.0.0.1", Port = fixture.Device.Port };
        Assert.Null(await _modbus.ReadInputRegistersAsync(offline, 1, 3));
        Assert.Null(await _modbus.ReadHoldingRegistersAsync(offline, 0, 1));
        Assert.False(await _modbus.WriteMultipleRegistersAsync(offline, [1], 13));
    }

    [Fact]
    public async Task ClosesTheLinkWhenTheDeviceAnswersWithAnException()
    {
        var comms = new Comms("127.0.0.1", fixture.Device.Port, slaveId: 1);
        // Register 100 does not exist, so the device answers with an exception; afterwards no TCP
        // connection to the device's port may still be established.
        await Assert.ThrowsAnyAsync<Exception>(() => _modbus.ReadInputRegistersAsync(comms, 100, 1)); // no such register
        Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(),
            c => c.RemoteEndPoint.Port == fixture.Device.Port && c.State == TcpState.Established);
    }

    [Fact]
    public async Task ReadsInputRegistersOverModbusRtu()
    {
        var comms = new Comms(fixture.ComPort, 19200, Parity.Even);
        // The three input registers from 1 hold the device's --firmware 1.2.2 argument.
        Assert.Equal(new ushort[] { 1, 2, 2 }, await _modbus.ReadInputRegistersAsync(comms, 1, 3));
    }
}
