using System;
using System.Linq;
using System.Text;
using SolviVia;
using SolviVia.Communication;
using Xunit;

namespace ixriTo.Tests.Screens
{
    // C15. DataImportChannelSetting (WPF) lists "Unused" (index 0, the function of a fresh
    // Input_Data_Stream_Base) and then InputDataStreamTypes.functions; choosing "ROV Position" makes
    // an Input_Data_Stream_NMEA0183_Device_PositioningSystem and calls Cockpit.LinkInputStreams, which
    // hands every stream whose Function is functions[0] the ROV's GeoPos. Cockpit does not load under
    // Mono (WPF-typed fields), so the link is followed through the code and tested on what it rests on.
    public class DataImportTests
    {
        [Fact]
        public void PositioningStreamIsTheOnlyFunctions0StreamAndFillsTheLinkedRovPosition()
        {
            // Every stream type ixriTo.config can hold: only the positioning one answers functions[0]
            // (LinkInputStreams casts those), and none answers the "none" entry.
            foreach (Type t in InputDataStreamTypes.types)
            {
                Input_Data_Stream_Base s = (Input_Data_Stream_Base)Activator.CreateInstance(t);
                Assert.Equal(t == typeof(Input_Data_Stream_NMEA0183_Device_PositioningSystem), s.Function == InputDataStreamTypes.functions[0]);
            }
            Assert.DoesNotContain(new Input_Data_Stream_Base().Function, InputDataStreamTypes.functions);

            // Made from the channel's stream as Function_SelectionChanged does, then linked.
            Input_Data_Stream_Base configured = new Input_Data_Stream_Base();
            configured.PortName = new CommPortName { SimpleName = "COM3" };
            Input_Data_Stream_NMEA0183_Device_PositioningSystem gps = new Input_Data_Stream_NMEA0183_Device_PositioningSystem(configured);
            ROV rov = new ROV();
            gps.GeoPos = rov.navigation.GeoPos;
            byte[] gga = Encoding.ASCII.GetBytes("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n");
            gps.Port_ReceivedData(null, new CommPort.DataReceivedArgs(gga));
            Assert.True(rov.navigation.GeoPos.Valid);
            Assert.Equal("048\u00b0 07.0380' N 011\u00b0 31.0000' E", rov.navigation.GeoPos.ToString());
        }
    }
}
