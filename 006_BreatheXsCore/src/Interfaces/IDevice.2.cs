using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Devices.PT10X;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces
{
    public interface IDevice
    {
        Boolean IsActive { get; set; }
        String Name { get; }
        String Description { get; }
        String Manifest { get; }
        String ComPort { get; set; }
        List<ISensor> Sensors { get; set; }
    }
}
