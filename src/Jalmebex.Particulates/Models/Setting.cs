/*
 * Describes one device setting for a firmware version: its name, CLR Type, formula, address,
 * current Value, unit, whether the UI shows it, and optional sub-settings. Every property is
 * settable, so a Setting can be filled in or changed after construction. The two constructors
 * differ only in whether the sub-setting list is supplied or starts empty.
 */
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class Setting : ISetting
{
    public int MajorVersion { get; set; }
    public int MinorVersion { get; set; }
    public int PatchVersion { get; set; }
    public string Name { get; set; }
    public Type Type { get; set; }
    public string Formula { get; set; }
    public Units Unit { get; set; }
    public object Address { get; set; }
    public object Value { get; set; }
    public bool IsDisplayed { get; set; }
    public bool ContainsSubSettings { get; set; }
    public List<ISubSetting> SubSettings { get; set; }

    public Setting(int majorVersion, int minorVersion, int patchVersion, string name, Type type, bool isDisplayed, string formula, object address, object value, Units unit, bool containsSubSettings)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        Name = name;
        Type = type;
        IsDisplayed = isDisplayed;
        Formula = formula;
        Address = address;
        // The ! only silences the nullable warning; a null value is stored as it is.
        Value = value!;
        Unit = unit;
        // Taken as given and not derived from SubSettings, so this constructor can report
        // sub-settings while its list is empty.
        ContainsSubSettings = containsSubSettings;
        SubSettings = [];
    }

    public Setting(int majorVersion, int minorVersion, int patchVersion, string name, Type type, bool isDisplayed, string formula, object address, object value, Units unit, bool containsSubSettings, List<ISubSetting> subSettings)
    {
        MajorVersion = majorVersion;
        MinorVersion = minorVersion;
        PatchVersion = patchVersion;
        Name = name;
        Type = type;
        IsDisplayed = isDisplayed;
        Formula = formula;
        Address = address;
        Value = value!;
        Unit = unit;
        ContainsSubSettings = containsSubSettings;
        SubSettings = subSettings;
    }
}
