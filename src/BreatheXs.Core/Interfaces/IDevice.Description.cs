/*
 * Adds an active flag and read-only description and manifest strings to the device contract.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Interfaces;

namespace BreatheXs.Core.Interfaces
{
    public partial interface IDevice
    {
        Boolean IsActive { get; set; }
        String Description { get; }
        String Manifest { get; }
    }
}
