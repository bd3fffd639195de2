/*
 * A named place with a latitude and a longitude.
 */
namespace Jalmebex.Particulates.Interfaces;

public interface ILocation
{
    string Location { get; set; }
    double Latitude { get; set; }
    double Longitude { get; set; }
}
