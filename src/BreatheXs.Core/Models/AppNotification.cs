/*
 * Holds notification text, an icon name and a colour. Every constructor assigns a new Guid, so no
 * two instances share an Id.
 */
using BreatheXs.Core.Interfaces;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Models;

public class AppNotification : IAppNotification
{
    public Guid Id { get; init; }
    public string Text { get; set; }
    public DateTime Timestamp { get; set; }
    public string Icon { get; set; }
    public string Colour { get; set; }

    public AppNotification()
    {
        Id = Guid.NewGuid();
        Text = string.Empty;
        Timestamp = DateTime.Now;
        Icon = string.Empty;
        Colour = string.Empty;
    }

    public AppNotification(string text, string icon, string colour)
    {
        Id = Guid.NewGuid();
        Text = text;
        Timestamp = DateTime.Now;
        Icon = icon;
        Colour = colour;
    }

    /// <summary>
    /// Use this overload to keep a given timestamp instead of the current local time; the Id is
    /// still new, so recreating a notification never reuses an earlier Id.
    /// </summary>
    public AppNotification(string text, string icon, string colour, DateTime timestamp)
    {
        Id = Guid.NewGuid();
        Text = text;
        Timestamp = timestamp;
        Icon = icon;
        Colour = colour;
    }
}
