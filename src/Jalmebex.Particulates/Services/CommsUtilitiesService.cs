using Microsoft.Extensions.Logging;
using System.IO.Ports;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Services;

public class CommsUtilitiesService : ICommsUtilitiesService
{
    private readonly ILogger<CommsUtilitiesService> _logger;

    public CommsUtilitiesService(ILogger<CommsUtilitiesService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// This method returns a list of com ports that are available on the machine.
    /// </summary>
    /// <returns>List of com ports available</returns>
    public List<string> GetComPorts()
    {
        try
        {
            return SerialPort.GetPortNames().ToList();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CommsUtilitiesService)}.{nameof(GetComPorts)}");
            throw;
        }
    }

    /// <summary>
    /// This method returns a list of baus rates available for Modbus.
    /// </summary>
    /// <returns>List of baud rates supported</returns>
    public List<int> GetModbusBaudRates()
    {
        try
        {
            return
            [
                4800,
                9600,
                14400,
                19200,
                38400,
                57600,
                115200
            ];
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CommsUtilitiesService)}.{nameof(GetModbusBaudRates)}");
            throw;
        }
    }

    /// <summary>
    /// This method returns a list of parities available for Modbus but removes
    /// the two not applicable from Jalmebex e.g. Mark and Space.
    /// </summary>
    public List<Parity> GetParities()
    {
        try
        {
            var parities = Enum.GetValues(typeof(Parity)).Cast<Parity>().ToList();

            parities.Remove(Parity.Mark);
            parities.Remove(Parity.Space);

            return parities;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(CommsUtilitiesService)}.{nameof(GetParities)}");
            throw;
        }
    }

}
