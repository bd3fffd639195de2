/*
 * Adds a recipient address and authentication and SSL switches to the SMTP settings contract.
 */
using System;

namespace BreatheXs.Core.Interfaces
{
    public partial interface ISmtpSettings
    {
        public String ToAddress { get; set; }
        //
        public Boolean RequiresAuth { get; set; }
        public Boolean UseSsl { get; set; }
    }
}
