/*
 * Builds a model of type T from CSV fields.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ICsvSettings<T>
{
    public T ConvertFromCsv(string[] data);
}
