/*
 * Builds lists of device settings for one firmware version and fills their values from raw input,
 * either CSV text fields or 16-bit Modbus registers, and can turn filled settings back into
 * registers. Each read call first builds a catalogue of new setting objects and keeps only those
 * whose major, minor and patch numbers match the given version. It then reads the raw entry at
 * each setting's address and evaluates the setting's formula with that entry bound as x. A setting
 * made of sub settings instead binds one entry per sub setting, under the sub setting's name, and
 * evaluates the combined formula. Float settings span two registers, named "a" and "b", and their
 * formulas come from the injected formula service for the chosen byte order. Most methods log any
 * exception and rethrow it, so one failure can be logged at several levels.
 */
using AirXsComms.Enums;
using AirXsComms.Interfaces;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;
using Jalmebex.Particulates.Models;

namespace AirXsComms.Services
{
    /// <summary>
    /// Holds no state of its own besides the two injected services. Every call builds new setting
    /// objects, so a Value written during one call is never seen by another.
    /// </summary>
    internal class AirXsSettingsService : IAirXsSettingsService
    {
        /// <summary>
        /// Supplies the register-to-float formula for each float setting and the pair of
        /// float-to-register formulas for its two sub settings. Both depend on the byte order, so
        /// the catalogue built for one byte order differs from the one built for another.
        /// </summary>
        private readonly IFormulaService _formulaService;
        /// <summary>
        /// Receives every exception caught in this class before it is rethrown.
        /// </summary>
        private readonly ILogger<AirXsSettingsService> _logger;

        /// <summary>
        /// Service for converting raw sensor data into usable setting objects.
        /// </summary>
        /// <param name="formulaService">The expression service to be used.</param>
        /// <param name="logger">The logger to be used in the service.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public AirXsSettingsService(IFormulaService formulaService, ILogger<AirXsSettingsService> logger)
        {
            // Failing here, at construction, matters because the register catalogue calls the
            // formula service for every float row and would otherwise fail only on first use.
            _formulaService = formulaService ?? throw new ArgumentNullException(nameof(formulaService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Takes the firmware revision and device settings file (formatted csv) as arguments. 
        /// Appropriate settings file is created from these parameters and values are populated 
        /// from the requested file data.
        /// </summary>
        /// <param name="firmwareVersion">The firmware revision number.</param>
        /// <param name="file">The device settings file.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        public List<ISetting> GetCsvSettings(IFirmwareVersion firmwareVersion, string[] file)
        {
            // The argument checks sit inside the try, so a null argument is also logged before the
            // ArgumentNullException reaches the caller.
            try
            {
                ArgumentNullException.ThrowIfNull(firmwareVersion);
                ArgumentNullException.ThrowIfNull(file);

                // Only an exact version match is returned. A version with no entries gives an
                // empty list, so the loop below does nothing and an empty list comes back without
                // any error.
                var settings = GenerateCsvSettings(firmwareVersion);

                foreach (var setting in settings)
                {
                    // Composite settings read several fields through their sub settings; plain
                    // settings read the single field at their own address.
                    if (setting.ContainsSubSettings)
                    {
                        // Throws InvalidDataException when a sub setting's field lies past the end
                        // of the file or is an empty string.
                        setting.Value = GenerateFromSubSetting(setting, file);
                    }
                    else
                    {
                        // Nothing checks the bounds here, so a file with fewer fields than the
                        // setting's address raises IndexOutOfRangeException. The field is passed
                        // as text, and any parsing is left to the setting's formula.
                        setting.Value = GenerateSetting(file[(int)setting.Address], setting);
                    }
                }

                // The returned objects are the catalogue entries themselves, with Value filled in
                // place.
                return settings;
            }
            catch (Exception ex)
            {
                // Any helper that failed has already logged this exception, so it appears again
                // here with this method's name.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GetCsvSettings)}");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Takes the firmware revision and device settings registers (modbus) as arguments. 
        /// Appropriate settings file is created from these parameters and values are populated 
        /// from the requested registers.
        /// </summary>
        /// <param name="firmwareVersion">The firmware revision number.</param>
        /// <param name="data">The device settings registers.</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="IndexOutOfRangeException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        [Obsolete("This method will be removed in the future.")]
        public List<ISetting> GetModbusSettings(IFirmwareVersion firmwareVersion, ushort[] data, ByteOrder byteOrder)
        {
            try
            {
                // These checks run inside the try, so a null argument is logged before it
                // propagates.
                ArgumentNullException.ThrowIfNull(firmwareVersion);
                ArgumentNullException.ThrowIfNull(data);

                // The byte order is passed through so that each float setting's formula, and its
                // sub setting formulas, match how the two registers are ordered on the device.
                var settings = GenerateModbusSettings(firmwareVersion, byteOrder);

                foreach (var setting in settings)
                {
                    // Only the float rows of the catalogue have sub settings; every other row is
                    // read from one register.
                    if (setting.ContainsSubSettings)
                    {
                        // Example: Alarm B Threshold has sub settings at 8 and 9, so data[8] is
                        // bound as a and data[9] as b before the float formula is evaluated.
                        setting.Value = GenerateFromSubSetting(setting, data);
                    }
                    else
                    {
                        // The highest single-register address in the catalogue is 18, so every
                        // listed version needs at least 19 registers here. A shorter array raises
                        // IndexOutOfRangeException at the first setting past its end.
                        setting.Value = GenerateSetting(data[(int)setting.Address], setting);
                    }
                }

                // Each returned setting carries its evaluated Value and stays linked to the
                // version and address it was read from.
                return settings;
            }
            catch (Exception ex)
            {
                // Logged under this method's name after any helper has already logged the same
                // exception.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GetModbusSettings)}");
                throw;
            }
        }

        /// <summary>
        /// Converts <c>ISetting</c> to Modbus settings.
        /// </summary>        
        /// <param name="settings">A list of device settings.</param>
        /// <param name="firmwareVersion">The firmware revision number.</param>
        /// <exception cref="InvalidDataException"></exception>
        [Obsolete("This method will be removed in the future.")]
        public ushort[] ConvertToModbus(List<ISetting> settings, IFirmwareVersion firmwareVersion)
        {
            try
            {
                // Both checks run inside the try, so a null argument is logged before it is
                // rethrown.
                ArgumentNullException.ThrowIfNull(firmwareVersion);
                ArgumentNullException.ThrowIfNull(settings);

                // Registers are appended in the order of the given list, not by each setting's
                // Address. The caller must therefore pass the settings in register order, as
                // GetModbusSettings returns them. With the catalogue's sixteen settings per
                // version, thirteen plain settings plus three two-register floats give 19
                // registers, covering addresses 0 to 18.
                var modbusSettings = new List<ushort>();

                foreach (var setting in settings)
                {
                    // A float setting produces two registers through its sub settings; every other
                    // setting produces one.
                    if (setting.ContainsSubSettings)
                    {
                        // Appends one register per sub setting, in sub setting order, to the same
                        // list the plain settings use.
                        SetModbusFromSubSetting(setting, ref modbusSettings);
                    }
                    else
                    {
                        // Convert.ToUInt16 throws OverflowException for a value outside 0 to 65535
                        // and returns 0 for a null Value.
                        modbusSettings.Add(Convert.ToUInt16(setting.Value));
                    }
                }

                // The array length equals the number of registers appended, so it can differ from
                // the number of settings passed in.
                return modbusSettings.ToArray();
            }
            catch (Exception ex)
            {
                // Logged under this method's name; the exception is then rethrown unchanged.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(ConvertToModbus)}");
                throw;
            }
        }

        /// <summary>
        /// Gets all CSV settings for the specified firwmare version.
        /// </summary>
        /// <param name="firmwareVersion">The firmware revision number.</param>
        /// <returns><c>List</c> of <c>ISetting</c>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private List<ISetting> GenerateCsvSettings(IFirmwareVersion firmwareVersion)
        {
            try
            {
                // All three version parts must be equal; there is no range or nearest-version
                // fallback. A version with no rows in the catalogue gives an empty list.
                return firmwareVersion is not null ? 
                    PopulateAllCsvSettings().FindAll(x => x.MajorVersion == firmwareVersion.MajorVersion
                            && x.MinorVersion == firmwareVersion.MinorVersion
                            && x.PatchVersion == firmwareVersion.PatchVersion) : 
                        throw new ArgumentNullException(nameof(firmwareVersion));
            }
            catch (Exception ex)
            {
                // Logs the failure with this method's name before passing it up to the public
                // caller, which logs it again.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GenerateCsvSettings)}");
                throw;
            }
        }

        /// <summary>
        /// Gets all Modbus settings for the specified firwmare version.
        /// </summary>
        /// <param name="firmwareVersion">The firmware revision number.</param>
        /// <returns><c>List</c> of <c>ISetting</c>.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        private List<ISetting> GenerateModbusSettings(IFirmwareVersion firmwareVersion, ByteOrder byteOrder)
        {
            try
            {
                // Every version in the register catalogue has sixteen rows, so a match returns
                // those sixteen settings in catalogue order, which is also register order.
                return firmwareVersion is not null ?
                    PopulateAllModbusSettings(byteOrder).FindAll(x => x.MajorVersion == firmwareVersion.MajorVersion
                            && x.MinorVersion == firmwareVersion.MinorVersion
                            && x.PatchVersion == firmwareVersion.PatchVersion) :
                        throw new ArgumentNullException(nameof(firmwareVersion));
            }
            catch (Exception ex)
            {
                // Logs the failure before the public caller logs it again.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GenerateModbusSettings)}");
                throw;
            }
        }

        /// <summary>
        /// Populates a list with all settings for all versions.
        /// </summary>
        /// <returns><c>List</c> of <c>ISetting</c> of all <c>ISetting</c>s.</returns>
        private List<ISetting> PopulateAllCsvSettings()
        {
            try
            {
                var settings = new List<ISetting>();

                return settings;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(PopulateAllCsvSettings)}");
                throw;
            }
        }

        /// <summary>
        /// Populates a list of all settings for all versions.
        /// </summary>
        /// <param name="byteOrder">The byte order for floating point numbers.</param>
        /// <returns><c>List</c> of <c>ISetting</c> of all <c>ISetting</c>s.</returns>
        internal List<ISetting> PopulateAllModbusSettings(ByteOrder byteOrder)
        {
            // The whole catalogue is rebuilt on every call, so the objects handed out never carry
            // values from an earlier call.
            try
            {
                // Ten versions are listed, from 1.2.3 down to 1.0.0, with no 1.0.2. Each has the
                // same sixteen rows at the same addresses. Versions 1.2.3 and 1.2.2 use
                // AlarmConfigV122 for the alarm channel type, and the older ones use AlarmConfig.
                // Each float row takes two registers, so the row after it starts two addresses
                // later: 1 then 3, 3 then 5, 8 then 10. For each float row the formula service is
                // called once here and twice inside GenerateFloatSubSettings.
                var settings = new List<ISetting>
                {
                    new Setting(1, 2, 3, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Particle Density", typeof(float), true, _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)),
                    new Setting(1, 2, 3, "Alarm A Threshold", typeof(float), true, _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),
                    new Setting(1, 2, 3, "Alarm A Channel", typeof(AlarmConfigV122), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Alarm B Threshold", typeof(float), true, _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 2, 3, "Alarm B Channel", typeof(AlarmConfigV122), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 2, 3, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),

                    new Setting(1, 2, 2, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)),  // Global
                    new Setting(1, 2, 2, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),   // Settings
                    new Setting(1, 2, 2, "Alarm A Channel", typeof(AlarmConfigV122), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 2, 2, "Alarm B Channel", typeof(AlarmConfigV122), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 2, 2, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),
                    
                    new Setting(1, 2, 1, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global  
                    new Setting(1, 2, 1, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 2, 1, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 2, 1, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 2, 1, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),
                    
                    new Setting(1, 2, 0, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global 
                    new Setting(1, 2, 0, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 2, 0, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 2, 0, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 2, 0, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),

                    new Setting(1, 1, 3, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global
                    new Setting(1, 1, 3, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 1, 3, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 1, 3, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 1, 3, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),

                    new Setting(1, 1, 2, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global
                    new Setting(1, 1, 2, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 1, 2, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 1, 2, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 1, 2, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),

                    new Setting(1, 1, 1, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global 
                    new Setting(1, 1, 1, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 1, 1, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 1, 1, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 1, 1, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),
                    
                    new Setting(1, 1, 0, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global 
                    new Setting(1, 1, 0, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 1, 0, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 1, 0, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 1, 0, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),

                    new Setting(1, 0, 1, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global  
                    new Setting(1, 0, 1, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 0, 1, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 0, 1, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 0, 1, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, []),
                    
                    new Setting(1, 0, 0, "Data Polarity", typeof(ByteOrder), true, "x", 0, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Particle Density", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 1, 0, Units.kilogramsMetreCubed, true, GenerateFloatSubSettings(1, byteOrder)), // Global 
                    new Setting(1, 0, 0, "Alarm A Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 3, 0, Units.mg, true, GenerateFloatSubSettings(3, byteOrder)),  // Settings
                    new Setting(1, 0, 0, "Alarm A Channel", typeof(AlarmConfig), true, "x", 5, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Alarm A Mode", typeof(AlarmMode), true, "x", 6, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Alarm A Invert", typeof(AlarmInvert), true, "x", 7, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Alarm B Threshold", typeof(float), true,  _formulaService.ModbusToFloatFormula(byteOrder), 8, 0, Units.mg, true, GenerateFloatSubSettings(8, byteOrder)),
                    new Setting(1, 0, 0, "Alarm B Channel", typeof(AlarmConfig), true, "x", 10, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Alarm B Mode", typeof(AlarmMode), true, "x", 11, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Alarm B Invert", typeof(AlarmInvert), true, "x", 12, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Seconds", typeof(ushort), false, "x", 13, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Minutes", typeof(ushort), false, "x", 14, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Hours", typeof(ushort), false, "x", 15, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Day", typeof(ushort), false, "x", 16, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Month", typeof(ushort), false, "x", 17, 0, Units.none, false, []),
                    new Setting(1, 0, 0, "Year", typeof(ushort), false, "x", 18, 0, Units.none, false, [])
                };                

                // The full list, holding 160 entries, is returned unfiltered; callers narrow it to
                // one version.
                return settings;
            }
            catch (Exception ex)
            {
                // A failure in the formula service while the list is being built is logged here
                // before it propagates.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(PopulateAllModbusSettings)}");
                throw;
            }
        }

        /// <summary>
        /// Generates a setting using the csv data and the provided formula.
        /// </summary>
        /// <param name="value">The raw setting data.</param>
        /// <param name="setting">The <c>ISetting</c> associated with the data.</param>
        /// <returns>The generated setting object.</returns>
        private object GenerateSetting(object value, ISetting setting)
        {
            // Used for the plain settings of both the CSV and the Modbus paths, so value is either
            // a text field or a ushort register.
            try
            {
                // A new expression is built for each setting from that setting's own formula.
                var expression = new Jalmebex.Mee.Expression(setting.Formula);

                // The raw value is always bound under the name x, which is the formula every
                // non-float row in the catalogue uses.
                expression.Bind("x", value);

                // The evaluated result becomes the setting's Value in the caller.
                return expression.Eval();
            }
            catch (Exception ex)
            {
                // Logs a parse or evaluation failure of the formula before rethrowing it.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GenerateSetting)}");
                throw;
            }
        }

        /// <summary>
        /// Generates the setting using the sub settings and associated csv data.
        /// </summary>
        /// <param name="setting">The setting to be generated.</param>
        /// <param name="csvData">The csv data as a string.</param>
        /// <returns>The generated setting object.</returns>
        /// <exception cref="InvalidDataException"></exception>
        private object GenerateFromSubSetting(ISetting setting, string[] csvData)
        {
            // This overload serves the CSV path; the ushort overload below serves the Modbus path
            // with a different expression library.
            try
            {
                // The formula is the setting's combined one, which refers to its sub settings by
                // name instead of x.
                var expression = new Jalmebex.Mee.Expression(setting.Formula);

                foreach (var subSetting in setting.SubSettings)
                {
                    // The address comes from the sub setting, not from the parent setting.
                    var address = (int)subSetting.Address;
                    // The length test comes first, so the index is read only when it exists. An
                    // empty field counts as missing, just like a field past the end of the array.
                    if (csvData.Length > address && csvData[address] != string.Empty)
                    {
                        // The text is bound as is, without parsing, under the sub setting's name,
                        // e.g. "a" or "b" for a float.
                        expression.Bind(subSetting.Name, csvData[address]);
                    }
                    else
                    {
                        // One missing part rejects the whole setting; nothing is bound or
                        // evaluated for it.
                        throw new InvalidDataException($"The sensor {subSetting.Name} is missing data.");
                    }
                }

                // Evaluation happens only after every sub setting has been bound.
                return expression.Eval();
            }
            catch (Exception ex)
            {
                // Logs missing-data and evaluation failures before the public caller logs them
                // again.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GenerateFromSubSetting)}");
                throw;
            }
        }

        /// <summary>
        /// Generates the setting using the sub settings and associated modbus registers.
        /// </summary>
        /// <param name="setting">The setting to be generated.</param>
        /// <param name="modbusData">The modbus data as an array of <c>ushort</c>.</param>
        /// <returns>The generated setting object.</returns>
        /// <exception cref="InvalidDataException"></exception>
        private object GenerateFromSubSetting(ISetting setting, ushort[] modbusData)
        {
            // The Modbus counterpart of the CSV overload above; registers are always numbers, so
            // there is no empty check.
            try
            {
                // A new variable dictionary is made for each call, so names bound for one setting
                // never carry over to the next.
                var expression = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator
                {
                    Variables = new Dictionary<string, object>()
                };

                foreach (var subSetting in setting.SubSettings)
                {
                    var address = (int)subSetting.Address;
                    // A sub setting whose register lies past the end of the array raises
                    // InvalidDataException instead of IndexOutOfRangeException.
                    if (modbusData.Length > address)
                    {
                        // Dictionary.Add throws on a repeated name. The float sub settings use the
                        // distinct names "a" and "b", so each binds once.
                        expression.Variables.Add(subSetting.Name, modbusData[address]);
                    }
                    else
                    {
                        throw new InvalidDataException($"The sub setting {subSetting.Name} is missing data.");
                    }
                }

                // Example: for Particle Density, registers 1 and 2 are bound as a and b, and the
                // register-to-float formula combines them into the float value.
                return expression.Evaluate(setting.Formula);
            }
            catch (Exception ex)
            {
                // Logged under this method's name, then again by the public caller.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(GenerateFromSubSetting)}");
                throw;
            }
        }

        /// <summary>
        /// Sets the modbus data from the sub setting value.
        /// </summary>
        /// <param name="setting">The setting to get the sub setting data from.</param>
        /// <param name="data">The modbus data to be set.</param>
        /// <returns><c>True</c> if no issues, <c>false</c> otherwise.</returns>
        private bool SetModbusFromSubSetting(ISetting setting, ref List<ushort> data)
        {
            // Reverses GenerateFromSubSetting. The setting's single value is split into one
            // register per sub setting and appended to the caller's list.
            try
            {
                // A new evaluator is made per setting, so the variable names "a" and "b" can be
                // reused for every float setting without clashing.
                var expression = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator
                {
                    Variables = new Dictionary<string, object>()
                };

                // Registers are appended in sub setting order, so for a float the register of "a"
                // comes before that of "b". This matches the addresses GenerateFloatSubSettings
                // assigns.
                foreach (var subSetting in setting.SubSettings)
                {
                    // Each sub setting gets its own variable that holds the whole setting value,
                    // converted to the setting's type. Convert.ChangeType throws when Value cannot
                    // be converted, for example when it is null and the type is a value type.
                    expression.Variables.Add(subSetting.Name, Convert.ChangeType(setting.Value, setting.Type));

                    // The sub setting's formula extracts its part of the value, and the result is
                    // cast to ushort before being appended.
                    data.Add(expression.Evaluate<ushort>(subSetting.Formula));
                }

                // Reaching this line means every sub setting produced a register.
                return true;
            }
            catch (Exception ex)
            {
                // A conversion or evaluation failure is logged here and then again by
                // ConvertToModbus.
                _logger.LogError(ex, $"{nameof(AirXsSettingsService)}.{nameof(SetModbusFromSubSetting)}");
                throw;
            }
        }

        /// <summary>
        /// Generates the float sub settings that make up a setting object.
        /// </summary>
        /// <param name="address">The address of the first sub setting.</param>
        /// <param name="byteOrder">The byte order of the data.</param>
        /// <returns>A list of sub settings.</returns>
        private List<ISubSetting> GenerateFloatSubSettings(int address, ByteOrder byteOrder)
        {
            // The two parts take consecutive addresses: "a" at the given address and "b" at the
            // next. For example, 3 gives a at 3 and b at 4. The first float-to-register formula
            // goes to a and the second to b, and the service is called once for each.
            var subsettings = new List<ISubSetting>
            {
                new SubSetting("a", address, (ushort)0, _formulaService.FloatToModbusFormula(byteOrder)[0]),
                new SubSetting("b", address + 1, (ushort)0, _formulaService.FloatToModbusFormula(byteOrder)[1])
            };

            // The list order, a then b, sets the order in which SetModbusFromSubSetting appends
            // the two registers.
            return subsettings;
        }
    }
}
