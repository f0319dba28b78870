using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using SolviVia;
using Xunit;

namespace ixriTo.Tests.Cockpit
{
    // C1 start. Cockpit, CockpitDisplayManager and CockpitConfigData (it holds VideoDisplay's nested
    // parameter classes) have WPF-typed fields and do not load under Mono, so Start/Current_Exit's
    // ixriTo.config round trip and LoadOverrides/LoadInstruments' scans are followed through the code;
    // these tests cover what loads: the build output the scans read, the trace log App starts, and the
    // depth settings (C10) the config carries to and from the ROV. C5-C9 and C11 sit in WPF windows
    // (VideoDisplay, UserSettings, the settings panels) and in VideoDisplay_videocapx, whose work all
    // lands in the capture-control stand-in: they are followed through the code.
    public class StartTests
    {
        static string CockpitOutput()
        {
            // The test assembly's own (not shadow-copied) folder: <root>/tests/bin/<Configuration>/net48.
            string testDir = Path.GetDirectoryName(new Uri(typeof(StartTests).Assembly.CodeBase).LocalPath);
            string config = Path.GetFileName(Path.GetDirectoryName(testDir));
            string root = testDir;
            while (!File.Exists(Path.Combine(root, "ixriTo.sln")))
                root = Path.GetDirectoryName(root);
            return Path.Combine(root, "002_ixriTo", "bin", config, "net48");
        }

        [Fact]
        public void BuildOutputHoldsWhatStartLoads()
        {
            string dir = CockpitOutput();
            Assert.True(File.Exists(Path.Combine(dir, "ixriTo.exe")));
            // LoadOverrides: *Override.dll beside the exe.
            Assert.Equal(new[] { "ixriToOverride.dll" }, Directory.GetFiles(dir, "*Override.dll").Select(Path.GetFileName));
            // LoadInstruments: every file in Instruments\ (GetFiles throws when the folder is missing).
            var instruments = Directory.GetFiles(Path.Combine(dir, "Instruments")).Select(f => AssemblyName.GetAssemblyName(f).Name).OrderBy(n => n);
            Assert.Equal(new[] { "AttitudeThrustCompositeGuage", "briveNex", "DepthGauge", "vrMainCameraSettings", "vrManip", "vrRovHealth", "vrUmbilicalTurns", "vrWaterTemperature" },
                instruments, StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public void TraceLogStartsAfreshAndKeepsThePreviousRun()
        {
            // App's constructor starts the log before the cockpit; touching DiagnosticsManager also
            // builds its host diagnostics, which LoadInstruments/LoadOverrides register plug-ins with.
            MethodInfo init = typeof(CockpitConfigData.DepthConfigurationData).Assembly.GetType("ixriTo.Diagnostics.DiagnosticsManager", true).GetMethod("InitializeTrace");
            string name = "cockpit_test_" + Guid.NewGuid().ToString("N") + ".txt";
            string log = Path.GetTempPath() + name, previous = Path.GetTempPath() + "previous_" + name;
            int listeners = Trace.Listeners.Count;
            Action<string> run = line =>
            {
                init.Invoke(null, new object[] { name });
                Trace.WriteLine(line + name);
                Trace.Listeners[listeners].Close();
                Trace.Listeners.RemoveAt(listeners);
            };
            try
            {
                run("first run ");
                run("second run ");
                Assert.Contains("first run " + name, File.ReadAllText(previous));
                string current = File.ReadAllText(log);
                Assert.DoesNotContain("first run " + name, current);
                Assert.Contains("second run " + name, current);
            }
            finally
            {
                while (Trace.Listeners.Count > listeners) Trace.Listeners.RemoveAt(listeners);
                File.Delete(log);
                File.Delete(previous);
            }
        }

        [Fact]
        public void DepthConfigGoesToTheRovAndComesBack()
        {
            double density = SolviVia.Util.PhysicalUnits.FluidDensity, gravity = SolviVia.Util.PhysicalUnits.Gravity;
            try
            {
                var rov = new ROV();
                var saved = new CockpitConfigData.DepthConfigurationData
                {
                    FluidDensity = 997, Gravity = 9.79, AllowAutoZero = false, UseCustomDepthConversion = true,
                    CustomDepthConversion = 0.0102, pressure_zero = 12.5, DepthOffset = -0.4
                };
                saved.Update(rov);
                Assert.Equal(997, SolviVia.Util.PhysicalUnits.FluidDensity);
                Assert.Equal(12.5, rov.navigation.PressureZeroOffset);
                Assert.True(rov.navigation.UseCustomDepthConversion);

                var exit = new CockpitConfigData.DepthConfigurationData();
                exit.Commit(rov);
                Assert.Equal(saved.FluidDensity, exit.FluidDensity);
                Assert.Equal(saved.Gravity, exit.Gravity);
                Assert.Equal(saved.AllowAutoZero, exit.AllowAutoZero);
                Assert.Equal(saved.UseCustomDepthConversion, exit.UseCustomDepthConversion);
                Assert.Equal(saved.CustomDepthConversion, exit.CustomDepthConversion);
                Assert.Equal(saved.pressure_zero, exit.pressure_zero);
                Assert.Equal(saved.DepthOffset, exit.DepthOffset);
            }
            finally { SolviVia.Util.PhysicalUnits.FluidDensity = density; SolviVia.Util.PhysicalUnits.Gravity = gravity; }
        }

        // I4: the main camera's quick commands ship as Data\cameraQuickMenu.config, which Camera loads
        // from the application data folder; the instrument shows FACTORY as its icon.
        [Fact]
        public void ShippedQuickCommandsLoadIntoTheCamera()
        {
            string shipped = Path.Combine(CockpitOutput(), "..", "..", "..", "Data", "cameraQuickMenu.config");
            string name = "cockpit_test_" + Guid.NewGuid().ToString("N") + ".config";
            string copy = new SolviVia.Util.ConfigurationFile<object>().StandardDirectory + name;
            File.Copy(shipped, copy);
            try
            {
                var camera = new Camera();
                Assert.True(camera.LoadQuickCommands(name));
                Assert.Equal(2, camera.QuickCommands.Count);
                Assert.Contains(camera.QuickCommands, q => q.ShortName == "FACTORY");
                Assert.All(camera.QuickCommands, q => Assert.NotNull(q.GetMenuCommands()));
            }
            finally { File.Delete(copy); }
        }
    }
}
