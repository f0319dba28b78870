// U5 axis / I2 depth gauge: Scale is the value <-> pixel mapping under Axis (DepthGauge places its depth flag with
// W2STransform and turns the dragged depth-hold marker back into a target with S2WTransform). Axis itself is WPF.
using SolviVia.UI;
using Xunit;

namespace ixriTo.Tests.UI
{
    public class AxisScaleTests
    {
        [Fact]
        public void Scale_MapsValueToPixelAndBack_AfterRangeAndLimitsInEitherOrder()
        {
            Scale s = new Scale();
            s.SetRange(300);          // canvas height first (SizeChanged), then the limits (LoadConfig / settings panel)
            s.Min = 0;
            s.Max = 100;

            Assert.Equal(150.0, s.Transform(50), 9);
            Assert.Equal(50.0, s.Inverse(150), 9);
            Assert.Equal(0.0, s.Transform(0), 9);     // Min at the top: depth grows downward

            s.SetRange(600);          // resized window: same limits, new pixel range
            Assert.Equal(300.0, s.Transform(50), 9);

            s.Up = false;
            Assert.Equal(600.0, s.Transform(0), 9);
            Assert.Equal(25.0, s.Inverse(s.Transform(25)), 9);
        }
    }
}
