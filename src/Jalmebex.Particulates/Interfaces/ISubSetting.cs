/*
 * Contract for one part of a composite setting, each part with its own formula and address.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISubSetting
{
    public string Name { get; set; }
    public string Formula { get; set; }
    public object Address { get; set; }
    public object Value { get; set; }
}
