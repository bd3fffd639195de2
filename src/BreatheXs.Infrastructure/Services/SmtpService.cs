/*
 * Keeps a single SMTP settings record through the generic repository, encrypting the sender
 * address, username, password and server name before they are written and decrypting them after
 * they are read. GetAsync returns the stored record; when the table is empty, it first writes a
 * blank record with a new id and port 25 and then reads it back. SaveAsync encrypts a copy of the
 * given settings and updates the row with the matching id. Port, to-address and the authentication
 * and SSL flags are stored as given. Every method logs errors and rethrows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BreatheXs.Core.Interfaces;
using BreatheXs.Core.Models;
using BreatheXs.Core.Repositories;
using BreatheXs.Core.Services;
using Microsoft.Extensions.Logging;
using AlraFen;

namespace BreatheXs.Infrastructure.Services
{
    public class SmtpService : ISmtpService
    {
        #region Private

        private readonly IGenericRepository _genericRepository;
        private readonly ILogger<SmtpService> _logger;

        #endregion

        public SmtpService(IGenericRepository genericRepository, ILogger<SmtpService> logger)
        {
            _genericRepository = genericRepository;
            _logger = logger;
        }

        /// <summary>
        /// Gets the email settings from the database. If they don't exists, create a blank entry in the table
        /// and return the settings back.
        /// </summary>
        /// <returns>An object implementing ISmtpSettings</returns>
        public async Task<ISmtpSettings> GetAsync()
        {
            try
            {
                ISmtpSettings settings;
                // The count check decides between reading the existing record and seeding a blank
                // one, so a first call on an empty table also writes to storage.
                if (await CheckSettingsExistAsync())
                    settings = await LoadSettingsAsync();
                else
                    settings = await CreateSettingsIfNotExistAsync();

                return settings;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(GetAsync)); throw;
            }
        }

        /// <summary>
        /// Saves the SMTP settings into the database.
        /// </summary>
        /// <param name="smtpSettings">The SMTP settings.</param>
        /// <returns>True if successful, false if otherwise.</returns>
        /// <exception cref="NullReferenceException">Thrown if the iSmtp settings are null.</exception>
        public async Task<bool> SaveAsync(ISmtpSettings smtpSettings)
        {
            try
            {
                // A null argument throws, and the catch below logs and rethrows it.
                if (smtpSettings == null)
                    throw new NullReferenceException($"The email settings cannot be null.");

                // Encrypt a copy, so the caller's settings stay readable and can be saved again.
                SmtpSettings settings = (SmtpSettings)EncryptEmailSettings(new SmtpSettings
                {
                    Id = smtpSettings.Id,
                    SmtpServer = smtpSettings.SmtpServer,
                    Username = smtpSettings.Username,
                    Password = smtpSettings.Password,
                    Port = smtpSettings.Port,
                    SendEmailAddress = smtpSettings.SendEmailAddress,
                    ToAddress = smtpSettings.ToAddress,
                    RequiresAuth = smtpSettings.RequiresAuth,
                    UseSsl = smtpSettings.UseSsl
                });

                // The row is matched by Id, and the returned bool comes straight from the
                // repository's update.
                return await _genericRepository.UpdateAsync(settings, x => x.Id == smtpSettings.Id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(SaveAsync));
                throw;
            }
        }

        private async Task<bool> CheckSettingsExistAsync()
        {
            try
            {
                // Compares with at least one, so a table holding several rows also counts as
                // existing.
                return (await _genericRepository.CountAllAsync<SmtpSettings>()) >= 1;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(CheckSettingsExistAsync)); throw;
            }
        }

        private async Task<ISmtpSettings> LoadSettingsAsync()
        {
            try
            {
                // Only the first row returned is used; with several rows, which one comes first
                // depends on the repository's ordering.
                ISmtpSettings settings = new List<ISmtpSettings>(await _genericRepository.GetAllAsync<SmtpSettings>()).FirstOrDefault();
                // Decryption works in place on the loaded object, which is then returned with
                // plain values.
                if (settings != null)
                    DecryptEmailSettings(settings);

                return settings;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, nameof(LoadSettingsAsync));
                throw;
            }
        }

        private async Task<ISmtpSettings> CreateSettingsIfNotExistAsync()
        {
            try
            {
                // ToAddress, RequiresAuth and UseSsl are not set here and keep their defaults.
                ISmtpSettings settings = new SmtpSettings()
                {
                    Id = Guid.NewGuid(),
                    SendEmailAddress = String.Empty,
                    Password = String.Empty,
                    Port = 25,
                    SmtpServer = String.Empty,
                    Username = String.Empty
                };

                // The blank strings are encrypted before saving, so the new row has the same
                // stored form as any saved record and decrypts cleanly on the reload below.
                EncryptEmailSettings(settings);
                await _genericRepository.SaveAsync((SmtpSettings)settings);

                // Reloading rather than returning the local object gives back decrypted values,
                // because the local object now holds encrypted ones.
                return await LoadSettingsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, nameof(CreateSettingsIfNotExistAsync));
                throw;
            }
        }

        private ISmtpSettings EncryptEmailSettings(ISmtpSettings smtpSettings)
        {
            try
            {
                // The four string fields are replaced in place and the same object is returned, so
                // the cast in SaveAsync yields the SmtpSettings copy that was passed in.
                smtpSettings.SendEmailAddress = Encryption.AESEncrypt(smtpSettings.SendEmailAddress);
                smtpSettings.Username = Encryption.AESEncrypt(smtpSettings.Username);
                smtpSettings.Password = Encryption.AESEncrypt(smtpSettings.Password);
                smtpSettings.SmtpServer = Encryption.AESEncrypt(smtpSettings.SmtpServer);

                return smtpSettings;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                throw;
            }
        }

        private ISmtpSettings DecryptEmailSettings(ISmtpSettings emailSettings)
        {
            try
            {
                // This reverses EncryptEmailSettings field by field, changing the passed object
                // itself.
                emailSettings.SendEmailAddress = Encryption.AESDecrypt(emailSettings.SendEmailAddress);
                emailSettings.Username = Encryption.AESDecrypt(emailSettings.Username);
                emailSettings.Password = Encryption.AESDecrypt(emailSettings.Password);
                emailSettings.SmtpServer = Encryption.AESDecrypt(emailSettings.SmtpServer);

                return emailSettings;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
                throw;
            }
        }
    }
}
