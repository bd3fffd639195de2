/*
 * Adds marker type, colour and tooltip text to the location members, so devices and plain markers
 * can be drawn the same way.
 */
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces;

public interface IMapMarker : ILocation
{
    string MapMarkerType { get; set; }
    string MapMarkerColor { get; set; }
    string MapTooltip { get; set; }
}
