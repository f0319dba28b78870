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
            string name = "coreTest_" + Guid.NewGuid().ToString("N") + ".config";
            var cam = new Camera();
            cam.QuickCommands = new List<Camera.QuickCommand> { new Camera.QuickCommand { ShortName = "WB", Description = "white balance", Command = "MDDR" } };
            cam.SaveQuickCommands(name);
            try
            {
                var other = new Camera();
                Assert.True(other.LoadQuickCommands(name));
                Assert.Equal("white balance", other.QuickCommands[0].Description);
                Assert.Equal(new[] { Camera.CameraButtonCommands.MENU, Camera.CameraButtonCommands.DOWN, Camera.CameraButtonCommands.DOWN, Camera.CameraButtonCommands.RIGHT },
                    other.QuickCommands[0].GetMenuCommands().ToArray());
                Assert.False(other.LoadQuickCommands("missing_" + name));
            }
            finally { File.Delete(new ConfigurationFile<object>().StandardDirectory + name); }
        }

        [Fact]
        public void K8_DevFileSavedByAccessoryFilesReadsBackAsItsType()
        {
            var adapter = new InterfaceAdapter_KCF_SmartTether();
            var files = new AccessoryConfigurationFiles();
            files.Save(adapter);
            string path = files.StandardDirectory + adapter.DeviceName + ".dev";
            try
            {
                object back = new SingleObjectSerializer().Read(path);
                var kcf = Assert.IsType<InterfaceAdapter_KCF_SmartTether>(back);
                Assert.Equal("COM15", kcf.PortName.SimpleName);
                Assert.Equal(115200, kcf.BaudRate);
            }
            finally { File.Delete(path); }

            var pam = new ExternalThruster { DeviceName = "coreTest_" + Guid.NewGuid().ToString("N"), NetworkID = 9, Deadband = 0.2 };
            files.Save(pam);
            path = files.StandardDirectory + pam.DeviceName + ".dev";
            try
            {
                var t = Assert.IsType<ExternalThruster>(new SingleObjectSerializer().Read(path));
                Assert.Equal(9, t.NetworkID);
                Assert.Equal(0.2, t.Deadband);
            }
            finally { File.Delete(path); }
        }
    }
}
