/*
 * Holds the notification list, where Add and Remove by Id report success as a flag.
 */
using BreatheXs.Core.Interfaces;

namespace BreatheXs.Core.Services;

public interface IAppNotificationService
{
    List<IAppNotification> Notifications { get; }
    bool Add(IAppNotification notification);
    bool Remove(Guid id);
}
