/*
 * Notification contract that adds text, icon and colour to the shared Id and timestamp members.
 */
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces;

public interface IAppNotification : IId, ITimestamp
{
    string Text { get; set; }
    string Icon { get; set; }
    string Colour { get; set; }
}
