using UnityEngine;
using Xunit;

public class EngineTests
{
    [Fact]
    public void FrameAdvancesTime()
    {
        StandIn.Reset();
        StandIn.Frame();
        Assert.Equal(1, Time.frameCount);
    }
}
