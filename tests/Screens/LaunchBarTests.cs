using System.IO;
using SolviVia.Util;
using Xunit;

namespace ixriTo.Tests.Screens
{
    // C20. The launch bar panel (WPF) adds one button per ExternalApplicationManager.KnownApplications
    // entry whose Path is set; the manager's static constructor loads KnownApplications.config and
    // takes each Path (not stored in the file) from the first of its PotentialPaths found on disk.
    // C14 (engine room opens evviVex), C18 (maintenance checklists, report, print/XPS), C19 (help
    // windows), C21 (ship hull mode), C22 (help) and C24 (imagery folder) sit in WPF windows and the
    // Cockpit class, which do not load under Mono: they are followed through the code.
    public class LaunchBarTests
    {
        [Fact]
        public void KnownApplicationsGetThePathFoundOnDisk()
        {
            string found = Path.GetTempFileName();
            var file = new ConfigurationFile<SerializableDictionary<string, ExternalApplication>>();
            string name = "ExternalApplications\\KnownApplications.config";
            var apps = new SerializableDictionary<string, ExternalApplication>();
            apps.Add("tool", new ExternalApplication("tool", null, "-x") { PotentialPaths = new[] { found + ".missing", found } });
            apps.Add("absent", new ExternalApplication("absent", found + ".missing", ""));
            file.SaveFile(name, apps, new[] { typeof(ExternalApplication) });
            try
            {
                Assert.Equal(found, ExternalApplicationManager.KnownApplications["tool"].Path);
                Assert.Equal("-x", ExternalApplicationManager.KnownApplications["tool"].Args);
                // No button for an application found nowhere.
                Assert.Null(ExternalApplicationManager.KnownApplications["absent"].Path);
            }
            finally
            {
                File.Delete(file.StandardDirectory + name);
                File.Delete(found);
            }
        }
    }
}
