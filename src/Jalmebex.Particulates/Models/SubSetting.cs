/*
 * Holds one part of a composite setting: name, address, formula and value, all freely settable.
 */
using Jalmebex.Particulates.Interfaces;

namespace Jalmebex.Particulates.Models;

public class SubSetting : ISubSetting
{
    public SubSetting(string name, object address, object value, string formula)
    {
        Name = name;
        Address = address;
        Value = value;
        Formula = formula;
    }

    public string Name { get; set; }
    public object Address { get; set; }
    public string Formula { get; set; }
    public object Value { get; set; }
}
