using System;

namespace BreatheXs.Core.Interfaces
{
    public interface ISmtpSettings
    {
        public String Id { get; set; }
        //
        public String SmtpServer { get; set; }
        public Int32 SmtpPortNo { get; set; }
        public String FromAddress { get; set; }
        public String ToAddress { get; set; }
        public String AuthUserName { get; set; }
        public String AuthCredentials { get; set; }
        //
        public Boolean RequiresAuth { get; set; }
        public Boolean UseSsl { get; set; }
    }
}
