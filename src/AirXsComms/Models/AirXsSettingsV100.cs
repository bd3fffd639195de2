/*
 * Converts a device's settings between a validated model and a flat array of 16-bit Modbus
 * registers. ConvertFromModbus takes register 0 as the byte order and then decodes the three
 * floats with it. ConvertToModbus writes the same fields in the same order and appends the current
 * UTC time. Float handling is left to the passed IFormulaService, and neither method uses the
 * instance it runs on.
 */
using AirXsComms.Enums;
using System.ComponentModel.DataAnnotations;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace AirXsComms.Models;

public class AirXsSettingsV100 : IModbusSettings<AirXsSettingsV100>
{
    [Required]
    [EnumDataType(typeof(ByteOrder))]
    [Display(Name = "Byte Order")]
    public ByteOrder ByteOrder { get; set; }

    /// <summary>
    /// Validation accepts 0 to 100 inclusive, and the constructor default of 1.92 falls inside it.
    /// </summary>
    [Required]
    [Range(0, 100, ErrorMessage = "Particle Density is invalid (1-100).")]
    [Display(Name = "Particle Density")]
    public float ParticleDensity { get; set; }

    [Required]
    [Display(Name = "Alarm A Threshold")]
    public float AlarmAThreshold { get; set; }

    /// <summary>
    /// Validation rejects numbers that are not defined AlarmConfig members, and such numbers can
    /// arise because ConvertFromModbus casts registers unchecked.
    /// </summary>
    [Required]
    [EnumDataType(typeof(AlarmConfig))]
    [Display(Name = "Alarm A Channel")]
    public AlarmConfig AlarmAChannel { get; set; }

    [Required]
    [EnumDataType(typeof(AlarmMode))]
    [Display(Name = "Alarm A Mode")]
    public AlarmMode AlarmAMode { get; set; }

    [Required]
    [EnumDataType(typeof(AlarmInvert))]
    [Display(Name = "Alarm A Invert")]
    public AlarmInvert AlarmAInvert { get; set; }

    [Required]
    [Display(Name = "Alarm B Threshold")]
    public float AlarmBThreshold { get; set; }

    [Required]
    [EnumDataType(typeof(AlarmConfig))]
    [Display(Name = "Alarm B Channel")]
    public AlarmConfig AlarmBChannel { get; set; }

    [Required]
    [EnumDataType(typeof(AlarmMode))]
    [Display(Name = "Alarm B Mode")]
    public AlarmMode AlarmBMode { get; set; }

    [EnumDataType(typeof(AlarmInvert))]
    [Required]
    [Display(Name = "Alarm B Invert")]
    public AlarmInvert AlarmBInvert { get; set; }

    public AirXsSettingsV100()
    {
        ByteOrder = ByteOrder.LittleEndianBytesSwapped;
        ParticleDensity = 1.92F;
        AlarmAThreshold = 0;
        AlarmAChannel = AlarmConfig.RcsFifteenMinutes;
        AlarmAMode = AlarmMode.Latching;
        AlarmAInvert = AlarmInvert.Off;
        AlarmBThreshold = 0;
        AlarmBChannel = AlarmConfig.RcsFifteenMinutes;
        AlarmBMode = AlarmMode.Latching;
        AlarmBInvert = AlarmInvert.Off;
    }

    /// <summary>
    /// Converts a Modbus array of values into a settings model.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="formulaService"></param>
    public AirXsSettingsV100 ConvertFromModbus(ushort[] data, IFormulaService formulaService)
    {
        try
        {
            if (data is null)
                throw new ArgumentNullException(nameof(data));

            // This is read first because every float below is decoded with this order; an
            // undefined number is cast through as is.
            ByteOrder byteOrder = (ByteOrder)data[0];

            // The offsets imply two registers per float: 0 is the byte order, 1-2 the density, 3-4
            // and 8-9 the thresholds, and 5-7 and 10-12 each alarm's channel, mode and invert.
            // Arrays shorter than 13 fail on indexing, and anything past index 12, such as the
            // appended timestamp, is ignored.
            AirXsSettingsV100 settings = new()
            {
                ByteOrder = byteOrder,
                ParticleDensity = formulaService.ConvertModbusToFloat(data, 1, byteOrder),
                AlarmAThreshold = formulaService.ConvertModbusToFloat(data, 3, byteOrder),
                AlarmAChannel = (AlarmConfig)data[5],
                AlarmAMode = (AlarmMode)data[6],
                AlarmAInvert = (AlarmInvert)data[7],
                AlarmBThreshold = formulaService.ConvertModbusToFloat(data, 8, byteOrder),
                AlarmBChannel = (AlarmConfig)data[10],
                AlarmBMode = (AlarmMode)data[11],
                AlarmBInvert = (AlarmInvert)data[12]
            };

            return settings;
        }
        catch (Exception)
        {
            // A bare throw passes the exception on with its original stack trace.
            throw;
        }
    }

    /// <summary>
    /// Returns an array of Modbus registers based on the settings model.
    /// </summary>
    /// <param name="model"></param>
    /// <param name="formulaService"></param>
    public ushort[] ConvertToModbus(AirXsSettingsV100 model, IFormulaService formulaService)
    {
        try
        {
            if (model is null)
                throw new ArgumentNullException(nameof(model));

            // One clock read, so the date and time registers hold the same moment.
            DateTime now = DateTime.UtcNow;

            // Collection spreads put each float's registers inline, keeping the first 13 entries
            // in the order ConvertFromModbus reads. Six clock registers follow: second, minute,
            // hour, day, month and year; at 14:05:09 UTC the first three are 9, 5 and 14.
            List<ushort> registers =
            [
                (ushort)model.ByteOrder,
                ..formulaService.ConvertFloatToModbus(model.ParticleDensity, model.ByteOrder),
                ..formulaService.ConvertFloatToModbus(model.AlarmAThreshold, model.ByteOrder),
                (ushort)model.AlarmAChannel,
                (ushort)model.AlarmAMode,
                (ushort)model.AlarmAInvert,
                ..formulaService.ConvertFloatToModbus(model.AlarmBThreshold, model.ByteOrder),
                (ushort)model.AlarmBChannel,
                (ushort)model.AlarmBMode,
                (ushort)model.AlarmBInvert,
                (ushort)now.Second,
                (ushort)now.Minute,
                (ushort)now.Hour,
                (ushort)now.Day,
                (ushort)now.Month,
                (ushort)(now.Year)
            ];

            // With two registers per float the array holds 19 entries.
            return registers.ToArray();
        }
        catch (Exception)
        {
            throw;
        }
    }
}
