/*
 * Any model with a settable Name.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IName
{
    string Name { get; set; }
}
