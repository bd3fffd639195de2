/*
 * Holds a licence key and machine code, and works out the Valid and Expired flags each time an
 * expiry date is assigned. Both constructors set the expiry to one day in the past, so a new
 * licence always starts expired and invalid until a later date is given.
 */
using System.ComponentModel;
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Models;

public class AppLicense : IAppLicense
{
    private DateTime _expiryDate;

    public AppLicense(string licenseKey, string machineCode)
    {
        LicenseKey = licenseKey;
        MachineCode = machineCode;
        // The assignment goes through the property, so the setter sets both flags; writing
        // _expiryDate directly would leave them both false.
        ExpiryDate = DateTime.Now.AddDays(-1);
    }

    public AppLicense(string machineCode)
    {
        LicenseKey = "00000-00000-00000-00000";
        MachineCode = machineCode;
        ExpiryDate = DateTime.Now.AddDays(-1);
    }

    public string LicenseKey { get; set; }

    public string MachineCode { get; private set; }


    public bool Valid { get; private set; }

    public bool Expired { get; private set; }

    public DateTime ExpiryDate
    {
        get => _expiryDate;
        set
        {
            _expiryDate = value;
            // Set expired flag
            Expired = ExpiryDate <= DateTime.Now;
            // Set valid flag
            Valid = !Expired;
            Console.WriteLine($"License: Valid: {Valid}, Expires: {ExpiryDate}");
            Console.WriteLine($"_expiryDate: {_expiryDate}");
        }
    }
}
