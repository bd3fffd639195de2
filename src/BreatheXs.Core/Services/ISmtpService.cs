/*
 * Contract to load and store SMTP settings asynchronously, with saving reporting a Boolean result.
 */
using System;
using System.Threading.Tasks;

namespace BreatheXs.Core.Services
{
    public interface ISmtpService
    {
        Task<Interfaces.ISmtpSettings> GetAsync();
        Task<Boolean> SaveAsync(Interfaces.ISmtpSettings smtpSettings);
    }
}
