/*
 * An identity Guid that can be set only during initialization.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface IId
{
    Guid Id { get; init; }
}
