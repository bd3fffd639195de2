/*
 * Publish targets; LiveData is the only member, and its value is zero.
 */
namespace BreatheXs.Core.Enums;

public enum Publish
{
    LiveData,
}
