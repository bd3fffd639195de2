using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Services;
using Easy.MessageHub;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace BreatheXs.Infrastructure.Services
{
	public class AppNotificationService : IAppNotificationService
	{
		#region Fields

		private readonly ILogger<AppNotificationService> _logger;
		private readonly IMessageHub _messageHub;

		#endregion



		#region Construction

		public AppNotificationService(ILogger<AppNotificationService> logger, IMessageHub messageHub)
		{
			_logger = logger;
			_messageHub = messageHub;
			Notifications = [];
		}

		#endregion



		#region IAppNotificationRepository Support - Class Properties

		/// <summary>
		/// Gets the list of notifications.
		/// </summary>
		public List<IAppNotification> Notifications { get; private set; }

		#endregion



		#region IAppNotificationRepository Support - Class Methods

		/// <summary>
		/// Adds notification to the list of notifications.
		/// </summary>
		/// <param name="notification">The notification to add.</param>
		/// <returns>True if successful, False otherwise.</returns>
		public bool Add(IAppNotification notification)
		{
			try
			{
				if (notification == null)
				{
					throw new NullReferenceException(nameof(notification));
				}

				if (!Notifications.Contains(notification))
				{
					Notifications.Add(notification);
					_messageHub.Publish(true);
				}

				return true;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(Add));
				throw;
			}
		}



		/// <summary>
		/// Removes the notifications with the given Id from the list of notifications.
		/// </summary>
		/// <param name="id"></param>
		/// <returns>True if any notification was removed, False otherwise.</returns>
		public bool Remove(Guid id)
		{
			try
			{
				if (Notifications.RemoveAll(x => x.Id == id) > 0)
				{
					_messageHub.Publish(true);
					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(Remove));
				throw;
			}
		}

		#endregion
	}
}
