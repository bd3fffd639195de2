/*
 * Contract for a device setting tied to a firmware version: name, CLR type, formula, address,
 * value, unit and sub-settings. Value is typed as object, so nothing here checks it against Type.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface ISetting : IFirmwareVersion, IUnit
{
     string Name { get; set; }
     Type Type { get; set; }
     string Formula { get; set; }
     object Address { get; set; }
     object Value { get; set; }
     bool ContainsSubSettings { get; set; }
     List<ISubSetting> SubSettings { get; set; }
     /// <summary>
     /// Determines which settings are visable on the UX
     /// </summary>
     bool IsDisplayed { get; set; }
}
