/*
 * Chart styles: a connected line or separate scatter points.
 */
namespace BreatheXs.Core.Enums;

public enum ChartType
{
    Line,
    Scatter
}
