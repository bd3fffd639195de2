/*
 * Turns CSV fields or register words into a serial string, and back.
 */
namespace AirXsComms.Interfaces;

public interface IAirXsSerialNumberService
{
    string CreateFromCsv(string[] data);

    string CreateFromModbus(ushort[] data);

    ushort[] ConvertForModbus(string serialNumber);
}
