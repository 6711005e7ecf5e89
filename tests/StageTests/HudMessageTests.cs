using Xunit;

public class HudMessageTests : StageSandbox
{
    [Fact]
    public void Messages_are_localized_and_formatted()
    {
        // Arguments after each '@' are put into the localized text in order.
        Assert.Equal("Продано Apple за $2", HudMessage.GetFormattedString("item_sold@Apple@2"));
        Assert.Equal("Сумка полна", HudMessage.GetFormattedString("bag_full"));
        Assert.Equal("no_key", HudMessage.GetFormattedString("no_key"));          // unknown keys stay as they are
        Assert.Equal("no_key@1", HudMessage.GetFormattedString("no_key@1"));
    }
}
