/*
 * Device contract that combines identity, serial number, name, location, comms, selection and map
 * marker members with model, sensors, alarms, latest telemetry, byte order and firmware data.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.Serializers;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Core.Interfaces;

/// <summary>
/// MongoDB reads and writes IDevice values through the Device class map, so fields typed as the
/// interface can be stored; the discriminator written by Device then picks the subclass.
/// </summary>
[BsonSerializer(typeof(ImpliedImplementationInterfaceSerializer<IDevice, BreatheXs.Core.Models.Device>))]
public partial interface IDevice : IId, ISerialNumber, IName, ILocation, IComms, ISelected, IMapMarker
{
    Jalmebex.Particulates.Enums.Models Model { get; set; }
    List<ISensor> Sensors { get; set; }
    List<DeviceFeatures> DeviceFeatures { get; init; }
    bool EmailAlerts { get; set; }
    string EmailAddress { get; set; }
    bool Archived { get; set; }
    string Image { get; set; }
    List<ISensorAlarm> SensorAlarms { get; set; }
    Telemetry LatestTelemetry { get; set; }
    List<Alarm> LiveAlarms { get; set; }
    ByteOrder ByteOrder { get; set; }
    IFirmwareVersion FirmwareVersion { get; set; }
    double[] LatLng { get; set; }
}
