using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using AlraFen;

namespace BreatheXs.Infrastructure.Services
{
	public class AppSettingsService : IAppSettingsService
	{
		#region Fields

		private readonly ILogger<AppSettingsService> _logger;

		#endregion



		#region Construction

		public AppSettingsService(ILogger<AppSettingsService> logger)
		{
			_logger = logger;
		}

		#endregion



		#region IApplicationSettings Support - Class Methods

		public IAppSettings Get()
		{
			try
			{
				if (!File.Exists(MultiPlatform.SettingsPath))
				{
					GenerateSettings();
				}

				return LoadSettings();
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(Get));
				throw;
			}
		}


		public bool Save(IAppSettings appSettings)
		{
			try
			{
				if (appSettings != null)
				{
					File.WriteAllText(MultiPlatform.SettingsPath, JsonConvert.SerializeObject(EncryptSettings(appSettings)));
					return true;
				}

				return false;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(Save));
				throw;
			}
		}

		#endregion



		#region IApplicationSettings Support - Private Methods

		/// <summary>
		/// Creates and saves the default settings.
		/// </summary>
		private void GenerateSettings()
		{
			try
			{
				var settings = new AppSettings
				{
					ConnectionString = "mongodb://127.0.0.1:27017",
					LoggingInterval = 10,
					LoggingIntervals = GetLoggingIntervals()
				};

				Save(settings);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(GenerateSettings));
				throw;
			}
		}



		/// <summary>
		/// Loads the settings from the settings file and decrypts them.
		/// </summary>
		private IAppSettings LoadSettings()
		{
			try
			{
				var appSettings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(MultiPlatform.SettingsPath));
				return DecryptSettings(appSettings);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(LoadSettings));
				throw;
			}
		}



		/// <summary>
		/// Returns the selectable logging intervals in seconds.
		/// </summary>
		/// <returns></returns>
		private static Dictionary<string, int> GetLoggingIntervals()
		{
			return new Dictionary<string, int>
			{
				{ "10 Seconds", 10 },
				{"20 Seconds", 20 },
				{ "30 Seconds", 30 },
				{ "1 Minute", 60 },             
				{ "5 Minutes", 300 },           
				{ "10 Minutes", 600 },          
				{ "15 Minutes", 900 },     
				{ "30 Minutes", 1800 },    
				{ "1 Hour", 3600 }      
			};
		}



		/// <summary>
		/// Returns a copy of the settings whose ConnectionString is encrypted; the given settings are left as they are.
		/// </summary>
		/// <param name="appSettings"></param>
		/// <returns></returns>
		private IAppSettings EncryptSettings(IAppSettings appSettings)
		{
			try
			{
				return new AppSettings
				{
					ConnectionString = Encryption.AESEncrypt(appSettings.ConnectionString),
					LoggingInterval = appSettings.LoggingInterval,
					LoggingIntervals = appSettings.LoggingIntervals
				};
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(EncryptSettings));
				throw;
			}
		}



		/// <summary>
		/// Decrypts the value assigned to the ConnectionString property in the IAppSettings interface.
		/// </summary>
		/// <param name="appSettings"></param>
		/// <returns></returns>
		private IAppSettings DecryptSettings(IAppSettings appSettings)
		{
			try
			{
				appSettings.ConnectionString = Encryption.AESDecrypt(appSettings.ConnectionString);
				return appSettings;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, nameof(DecryptSettings));
				throw;
			}
		}

		#endregion
	}
}
