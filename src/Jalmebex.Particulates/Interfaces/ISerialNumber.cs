/*
 * Any model carrying a settable device serial number.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ISerialNumber
{
    string SerNo { get; set; }
}
