/*
 * Checks that the parity choices offered for serial links are None, Odd and Even, in that order,
 * without Mark or Space.
 */
using System.IO.Ports;
using Jalmebex.Particulates.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace BreatheXs.Tests.Particulates;

public class CommsUtilitiesServiceTests
{
    [Fact]
    public void OffersNoMarkOrSpaceParity()
    {
        var utilities = DeviceServices.Build().GetRequiredService<ICommsUtilitiesService>();
        Assert.Equal(new[] { Parity.None, Parity.Odd, Parity.Even }, utilities.GetParities());
    }
}
