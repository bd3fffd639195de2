/*
 * Plain map marker record holding coordinates, marker type, colour, tooltip and location text; its
 * strings start empty rather than null.
 */
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Models;

public class MapMarker : IMapMarker
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string MapMarkerColor { get; set; } = string.Empty;
    public string MapTooltip { get; set; } = string.Empty;
    public string MapMarkerType { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
}
