/*
 * Abstract base for device records stored with MongoDB. The constructor gives every property a
 * non-null starting value: serial defaults of 115200 baud, even parity and slave 1, a network port
 * of 502 (the usual Modbus TCP port), plus map marker settings and empty sensor and alarm lists.
 * Subclasses such as AirXsDevice then overwrite the identity fields. Data annotations on SerNo,
 * Latitude, Longitude, IP and SlaveId give the validation ranges that attribute-based validators
 * check.
 */
using System.ComponentModel.DataAnnotations;
using System.IO.Ports;
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using MongoDB.Bson.Serialization.Attributes;

namespace BreatheXs.Core.Models;

/// <summary>
/// The required discriminator records the concrete subclass in each stored document, so loading
/// through Device or IDevice restores the right derived type.
/// </summary>
[BsonKnownTypes(typeof(AirXsDevice))]
[BsonDiscriminator(Required = true)]
public abstract class Device : IDevice
{
    public Device()
    {
        Id = Guid.NewGuid();
        SerNo = string.Empty;
        Name = $"{Jalmebex.Particulates.Enums.Models.Unknown} {SerNo}";
        Model = Jalmebex.Particulates.Enums.Models.Unknown;
        Location = "N/A";
        Protocol = CommsProtocol.Offline;
        ComPort = string.Empty;
        // ComPort stays empty until a port is chosen; baud rate and parity already hold usable
        // serial defaults.
        BaudRate = 115200;
        SlaveId = 1;
        Latitude = 0;
        Longitude = 0;
        MapMarkerColor = "green";
        MapMarkerType = "Balloon";
        IP = "192.168.0.1";
        Port = 502;
        SlaveId = 1;
        Parity = Parity.Even;
        IsSelected = false;
        MaxReading = 0;
        EmailAlerts = false;
        EmailAddress = string.Empty;
        MapTooltip = string.Empty;
        Archived = false;
        Image = string.Empty;
        FirmwareVersion = new FirmwareVersion();
        DeviceFeatures = [];
        LatestTelemetry = new Telemetry();
        Sensors = [];
        SensorAlarms = [];
        LiveAlarms = [];
        ByteOrder = ByteOrder.BigEndian;
        // Copies the two zero coordinates into a new array, latitude first; the array is not
        // linked to the properties, so changing them later leaves LatLng unchanged unless it is
        // reassigned.
        LatLng = [Latitude, Longitude];
    }

    public Guid Id { get; init; }
    public Jalmebex.Particulates.Enums.Models Model { get; set; }
    public List<DeviceFeatures> DeviceFeatures { get; init; }
    public double MaxReading { get; set; }
    public bool EmailAlerts { get; set; }

    [DataType(DataType.EmailAddress)]
    [EmailAddress]
    public string EmailAddress { get; set; }
    public bool Archived { get; set; }
    /// <summary>
    /// Together with MinLength below, a serial number passes validation only if it has 7 to 10
    /// characters; for example, 1234567 passes and 123456 fails.
    /// </summary>
    [MaxLength(10, ErrorMessage = "Please enter a serial number that is between 7 and 10 characters long.")]
    [MinLength(7, ErrorMessage = "Please enter a serial number that is between 7 and 10 characters long.")]
    public string SerNo { get; set; }
    public string Name { get; set; }
    public string Location { get; set; }
    /// <summary>
    /// Both bounds are inclusive, so -90 and 90 are accepted.
    /// </summary>
    [Range(-90, 90, ErrorMessage = "The entered latitude value is incorrect, please enter a value between -90 and 90.")]
    public double Latitude { get; set; }
    [Range(-180, 180, ErrorMessage = "The entered longitude value is incorrect, please enter a value between -180 and 180.")]
    public double Longitude { get; set; }
    public CommsProtocol Protocol { get; set; }
    public string ComPort { get; set; }
    public int BaudRate { get; set; }
    public Parity Parity { get; set; }
    [RegularExpression(@"^(?:[0-9]{1,3}\.){3}[0-9]{1,3}$")]
    public string IP { get; set; }
    public int Port { get; set; }
    /// <summary>
    /// Accepts 0 to 255, the range of one byte.
    /// </summary>
    [Range(0, 255, ErrorMessage = "The entered Modbus Slave ID setting is incorrect, please enter a value between 0 and 255.")]
    public int SlaveId { get; set; }
    public bool IsSelected { get; set; }
    public string MapMarkerType { get; set; }
    public string MapMarkerColor { get; set; }
    public string MapTooltip { get; set; }
    public string Image { get; set; }
    public Telemetry LatestTelemetry { get; set; }
    public List<ISensor> Sensors { get; set; }
    public List<ISensorAlarm> SensorAlarms { get; set; }
    public List<Alarm> LiveAlarms { get; set; }
    public ByteOrder ByteOrder { get; set; }
    public IFirmwareVersion FirmwareVersion { get; set; }
    public double[] LatLng { get; set; }
    public bool IsActive { get; set; }
    public string Description { get; set; }
    public string Manifest { get; set; }
}
