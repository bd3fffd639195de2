/*
 * Licence contract: the key and expiry can be set, while the machine code and both validity flags
 * are read-only.
 */
namespace BreatheXs.Core.Interfaces;

public interface IAppLicense
{
    string LicenseKey { get; set; }
    DateTime ExpiryDate { get; set; }
    string MachineCode { get; }
    bool Valid { get; }
    bool Expired { get; }
}
