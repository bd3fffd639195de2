/*
 * Single flag that marks an item as selected in a list.
 */
namespace BreatheXs.Core.Interfaces;

public interface ISelected
{
    bool IsSelected { get; set; }
}
