/*
 * Any model carrying a settable measurement unit.
 */
using Jalmebex.Particulates.Enums;

namespace Jalmebex.Particulates.Interfaces;

public interface IUnit
{
    Units Unit { get; set; }
}
