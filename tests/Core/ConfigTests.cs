/*
 * Checks that settings survive a save and reload: a camera's quick commands, input and output
 * stream dictionaries whose entries are derived stream types, and a device file written for one
 * accessory. Each test writes a file with a GUID-based name into the standard configuration
 * directory and deletes it in a finally block, so runs do not see each other's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolviVia;
using SolviVia.Communication;
using SolviVia.Device;
using SolviVia.Util;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K8 ConfigurationFile, SingleObjectSerializer, AccessoryConfigurationFiles
    public class ConfigTests
    {
        [Fact]
        public void K8_QuickCommandsRoundTripThroughConfigurationFile()
        {
            // The GUID in "N" format is 32 hex digits without dashes, so the name is unique per
            // run and usable as a file name.
            string name = "coreTest_" + Guid.NewGuid().ToString("N") + ".config";
            var cam = new Camera();
            cam.QuickCommands = new List<Camera.QuickCommand> { new Camera.QuickCommand { ShortName = "WB", Description = "white balance", Command = "MDDR" } };
            cam.SaveQuickCommands(name);
            try
            {
                var other = new Camera();
                Assert.True(other.RunQuickCommand());  // none invoked yet: nothing runs, finished
                Assert.True(other.LoadQuickCommands(name));
                Assert.Equal("white balance", other.QuickCommands[0].Description);
                // The command string "MDDR" is expected to become one button per letter: M gives
                // MENU, each D gives DOWN and R gives RIGHT.
                Assert.Equal(new[] { Camera.CameraButtonCommands.MENU, Camera.CameraButtonCommands.DOWN, Camera.CameraButtonCommands.DOWN, Camera.CameraButtonCommands.RIGHT },
                    other.QuickCommands[0].GetMenuCommands().ToArray());
                // A file that does not exist makes LoadQuickCommands return false rather than
                // throw.
                Assert.False(other.LoadQuickCommands("missing_" + name));
            }
            finally { File.Delete(new ConfigurationFile<object>().StandardDirectory + name); }
        }

        [Fact]
        public void K8_StreamDictionariesKeepTheirDerivedTypes()
        {
            string name = "coreTest_" + Guid.NewGuid().ToString("N") + ".config";
            var inputs = new InputDataStreamDictionary();
            // Two different derived types share one dictionary, so the type checks below only pass
            // if each entry's concrete type is stored in the file.
            inputs.Add("COM3", new Input_Data_Stream_NMEA0183_Device_PayoutSheave { LengthOffset = 2.5, Designation = "sheave" });
            inputs.Add("COM4", new Input_Data_Stream_NMEA0183_Device_PositioningSystem());
            var cf = new ConfigurationFile<InputDataStreamDictionary>();
            cf.SaveFile(name, inputs);
            try
            {
                Assert.True(cf.Load(name));
                var sheave = Assert.IsType<Input_Data_Stream_NMEA0183_Device_PayoutSheave>(cf.Data["COM3"]);
                Assert.Equal(2.5, sheave.LengthOffset);
                Assert.Equal("sheave", sheave.Designation);
                Assert.IsType<Input_Data_Stream_NMEA0183_Device_PositioningSystem>(cf.Data["COM4"]);
            }
            finally { File.Delete(cf.StandardDirectory + name); }

            // The same file name is reused here because the first file was already deleted in the
            // finally above.
            var outputs = new OutputDataStreamDictionary();
            outputs.Add("COM5", new Output_Data_Stream_NMEA0183 { SendDPT = true, MinDelay = 250 });
            var of = new ConfigurationFile<OutputDataStreamDictionary>();
            of.SaveFile(name, outputs);
            try
            {
                Assert.True(of.Load(name));
                var nmea = Assert.IsType<Output_Data_Stream_NMEA0183>(of.Data["COM5"]);
                Assert.True(nmea.SendDPT);
                Assert.Equal(250, nmea.MinDelay);
            }
            finally { File.Delete(of.StandardDirectory + name); }
        }

        [Fact]
        public void K8_DevFileSavedByAccessoryFilesReadsBackAsItsType()
        {
            var files = new AccessoryConfigurationFiles();
            var pam = new ExternalThruster { DeviceName = "coreTest_" + Guid.NewGuid().ToString("N"), NetworkID = 9, Deadband = 0.2 };
            files.Save(pam);
            // Save names the file after DeviceName with a ".dev" extension, which is why the
            // device name carries the GUID.
            string path = files.StandardDirectory + pam.DeviceName + ".dev";
            try
            {
                // A bare SingleObjectSerializer reads it back as ExternalThruster, so the file
                // itself records the type.
                var t = Assert.IsType<ExternalThruster>(new SingleObjectSerializer().Read(path));
                Assert.Equal(9, t.NetworkID);
                Assert.Equal(0.2, t.Deadband);
            }
            finally { File.Delete(path); }
        }
    }
}
