using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using BreatheXs.Infrastructure.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Models;

namespace BreatheXs.Infrastructure.Services
{
	public class AlarmService : IAlarmService
	{
		#region Fields

		private readonly IGenericRepository _genericRepository;
		private readonly ILogger<AlarmService> _logger;

		#endregion



		#region Construction

		public AlarmService(IGenericRepository genericRepository, ILogger<AlarmService> logger)
		{
			_genericRepository = genericRepository;
			_logger = logger;
		}

		#endregion



		#region IAlarmService Support - Class Methods

		/// <summary>
		/// Gets the total number of alarms in the database.
		/// </summary>
		/// <returns></returns>
		public async Task<long> CountAllAsync()
		{
			try
			{
				return await _genericRepository.CountAllAsync<Alarm>();
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(CountAllAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns a list of alarms for the given serial number and date range.
		/// </summary>
		/// <param name="serialNumber"></param>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <returns></returns>
		public async Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate)
		{
			try
			{
				if (string.IsNullOrEmpty(serialNumber))
				{
					throw new NullReferenceException(nameof(serialNumber));
				}

				return await _genericRepository.GetMultipleItemsAsync<Alarm>(x =>
					x.SerNo == serialNumber &&
					x.Timestamp >= startDate &&
					x.EndTime <= endDate);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns a list of alarms for the given serial number, sensor and date range.
		/// </summary>
		/// <param name="serialNumber"></param>
		/// <param name="sensor"></param>
		/// <param name="startDate"></param>
		/// <param name="endDate"></param>
		/// <returns></returns>
		public async Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber, string sensor, DateTime startDate, DateTime endDate)
		{
			try
			{
				if (string.IsNullOrEmpty(serialNumber))
				{
					throw new ArgumentNullException(nameof(serialNumber));
				}

				if (string.IsNullOrEmpty(sensor))
				{
					throw new ArgumentNullException(nameof(sensor));
				}

				return await _genericRepository.GetMultipleItemsAsync<Alarm>(x =>
					x.SerNo == serialNumber &&
					x.SensorName == sensor &&
					x.Timestamp >= startDate &&
					x.EndTime <= endDate);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns all alarms.
		/// </summary>
		/// <returns></returns>
		public async Task<IReadOnlyList<Alarm>> GetAllAsync()
		{
			try
			{
				return await _genericRepository.GetAllAsync<Alarm>();
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetAllAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns a list of alarms for the given serial number.
		/// </summary>
		/// <param name="serialNumber"></param>
		/// <returns></returns>
		public async Task<IReadOnlyList<Alarm>> GetAsync(string serialNumber)
		{
			try
			{
				return await _genericRepository.GetMultipleItemsAsync<Alarm>(x => x.SerNo == serialNumber);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns an alarm for the given Id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public async Task<Alarm> GetAsync(Guid id)
		{
			try
			{
				return await _genericRepository.GetSingleItemAsync<Alarm>(x => x.Id == id);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetAsync));
				throw;
			}
		}



		/// <summary>
		/// Returns a list of alarms raised within the given number of days.
		/// </summary>
		/// <param name="days"></param>
		/// <returns>IReadOnlyList<Alarm></returns>
		public async Task<IReadOnlyList<Alarm>> GetMostRecentAsync(int days)
		{
			try
			{
				return await _genericRepository.GetMultipleItemsAsync<Alarm>(x => x.Timestamp >= DateTime.Now.AddDays(-days));
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GetMostRecentAsync));
				throw;
			}
		}



		/// <summary>
		/// Saves the given alarm to the database.
		/// </summary>
		/// <param name="alarm"></param>
		/// <returns>True if the function saved successfully, False if otherwise.</returns>
		public async Task<bool> SaveAsync(Alarm alarm)
		{
			try
			{
				return await _genericRepository.SaveAsync(alarm);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(SaveAsync));
				throw;
			}
		}



		/// <summary>
		/// Saves the given alarms to the database
		/// </summary>
		/// <param name="alarms"></param>
		/// <returns>True if the function processed without error, False if otherwise.</returns>
		public async Task<bool> SaveAsync(IReadOnlyList<Alarm> alarms)
		{
			try
			{
				bool result = false;
				if (alarms != null && alarms.Count != 0)
				{
					result = await _genericRepository.SaveMultipleAsync(alarms.ToList());
				}
				return result;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(SaveAsync));
				throw;
			}
		}



		/// <summary>
		/// Updates an existing alarm in the database based on the given replacement alarm.
		/// </summary>
		/// <param name="alarm"></param>
		/// <returns>True if the function updated, False if otherwise.</returns>
		public async Task<bool> UpdateAsync(Alarm alarm)
		{
			try
			{
				return await _genericRepository.UpdateAsync(alarm, x => x.Id == alarm.Id);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(UpdateAsync));
				throw;
			}
		}



		/// <summary>
		/// Updates all the alarms with the device's serial number's name, if required. 
		/// </summary>
		/// <param name="device"></param>
		/// <returns>The number of alarms updated.</returns>
		/// <exception cref="NullReferenceException"></exception>
		/// <exception cref="Exception"></exception>
		public async Task<long> UpdateAlarmsDeviceNameAsync(IDevice device)
		{
			try
			{
				var alarms = await _genericRepository.GetMultipleItemsAsync<Alarm>(x => x.SerNo == device.SerNo);
				if (alarms?.Count > 0)
				{
					foreach (var alarm in alarms)
					{
						alarm.Name = device.Name;
					}

					return await _genericRepository.UpdateMultipleAsync(alarms);
				}

				return 0;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(UpdateAlarmsDeviceNameAsync));
				throw;
			}
		}

		#endregion
	}
}
