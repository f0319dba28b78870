using System;
using ixriToOverride;
using Xunit;

namespace ixriTo.Tests.Override
{
    // CockpitMelvaNexOverride holds a WPF OverrideDisplay field, so Mono cannot load the type: its UDP bridge
    // ($PVRMV in, thrusters written in Control(ROV), $PVRJS out) is followed through the code, not run here;
    // the $PVRND bytes Control(ROV) sends are 006's NMEA0183_Protocl_Generator.PVRND, checked in Core K5.
    // ThrustConverter writes every result to the WinForms Form1 read-out, which needs an X display (xvfb-run).
    public sealed class DisplayFactAttribute : FactAttribute
    {
        public DisplayFactAttribute()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                Skip = "Form1 needs an X display (run under xvfb-run)";
        }
    }

    public class OverrideTests
    {
        static ThrustConverter Converter(CockpitMelvaNexOverrideConfig config)
        {
            // as the plug-in's constructor joins it
            var tc = new ThrustConverter();
            tc.updateConfiguration(config);
            tc.setForm(new Form1());
            return tc;
        }

        [DisplayFact]
        public void DeadbandOffsetsAndScalesEachThruster()
        {
            var config = new CockpitMelvaNexOverrideConfig();
            config.thruster0Cal = new double[] { 5, -5 };
            var tc = Converter(config);

            double[] t = tc.convertThrust(50, 0, -30, 0);
            Assert.Equal(52.5, t[0], 6);
            Assert.Equal(50.5, t[1], 6);
            Assert.Equal(-30.7, t[2], 6);

            t = tc.convertThrust(0, 0, 0, 0);
            Assert.Equal(new double[] { 0, 0, 0 }, t);
        }

        [DisplayFact]
        public void YawMixesIntoBothThrustersUnlessHeadingTweak()
        {
            var tc = Converter(new CockpitMelvaNexOverrideConfig());

            double[] t = tc.convertThrust(0, 0, 0, 20);
            Assert.Equal(20.8, t[0], 6);
            Assert.Equal(-20.8, t[1], 6);
            t = tc.convertThrust(0, 0, 0, -20);
            Assert.Equal(-20.8, t[0], 6);
            Assert.Equal(20.8, t[1], 6);

            tc.BHeadingTweak = true;
            t = tc.convertThrust(0, 0, 0, 20);
            Assert.Equal(20.8, t[0], 6);
            Assert.Equal(0, t[1], 6);
            t = tc.convertThrust(0, 0, 0, -20);
            Assert.Equal(0, t[0], 6);
            Assert.Equal(20.8, t[1], 6);
        }

        [DisplayFact]
        public void AxisAndThrusterLimitsCap()
        {
            var config = new CockpitMelvaNexOverrideConfig();
            config.AxisForceLimits = new double[] { 40, 100, 100, 30 };
            config.ThrustForceLimits = new double[] { 60, 100, 25, 100 };
            var tc = Converter(config);

            double[] t = tc.convertThrust(100, 0, -100, 100);
            Assert.Equal(60, t[0], 6);
            Assert.Equal(10.9, t[1], 6);
            Assert.Equal(-25, t[2], 6);

            t = tc.convertThrust(-100, 0, 0, 0);
            Assert.Equal(-40.6, t[0], 6);
            Assert.Equal(-40.6, t[1], 6);
        }
    }
}
