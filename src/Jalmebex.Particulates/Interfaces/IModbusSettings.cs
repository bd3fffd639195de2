/*
 * Converts a model of type T to and from register words, with IFormulaService doing the number
 * packing.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IModbusSettings<T>
{
    ushort[] ConvertToModbus(T model, IFormulaService formulaService);
    T ConvertFromModbus(ushort[] data, IFormulaService formulaService);
}
