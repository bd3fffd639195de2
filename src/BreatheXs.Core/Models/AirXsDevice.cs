/*
 * Builds an AirXs device record from a serial number. The implicit base Device constructor runs
 * first, and this constructor then overwrites the model, display name, SD card feature, icon,
 * position and sensor list.
 */
using Jalmebex.Particulates;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;
using MongoDB.Bson.Serialization.Attributes;

namespace BreatheXs.Core.Models;

/// <summary>
/// Required = true always writes the type discriminator, so a document read back through the
/// abstract Device type is rebuilt as an AirXsDevice.
/// </summary>
[BsonKnownTypes(typeof(AirXsDevice))]
[BsonDiscriminator(Required = true)]
public class AirXsDevice : Device
{
    public AirXsDevice(string serialNumber)
    {
        SerNo = serialNumber;
        Name = Jalmebex.Particulates.Enums.Models.AirXS.GetDisplayName() + " " + serialNumber;
        Model = Jalmebex.Particulates.Enums.Models.AirXS;
        DeviceFeatures = [Jalmebex.Particulates.Enums.DeviceFeatures.ImportFile];
        Image = "/img/airxsicon.png";
        Longitude = 0;
        Latitude = 0;
        Location = string.Empty;
        Sensors = [];
        // The coordinates are copied into a new array, so later changes to Latitude or Longitude
        // do not update LatLng.
        LatLng = [Latitude, Longitude];
    }
}
