using FenvoVex.Model;
using Xunit;

namespace FenvoVex.Tests;

public class ValidationTests
{
    [Fact]
    public void RequiredNameIsRefusedWhenEmptyAndClearedOnceGiven()
    {
        var appliance = new Appliance { FriendlyName = "" };

        Assert.False(appliance.ValidateProperty(nameof(Appliance.FriendlyName)));
        Assert.NotEmpty(appliance.Errors[nameof(Appliance.FriendlyName)]);

        appliance.FriendlyName = "Kitchen heater";
        Assert.True(appliance.ValidateProperty(nameof(Appliance.FriendlyName)));
        Assert.Empty(appliance.Errors[nameof(Appliance.FriendlyName)]);
    }
}
