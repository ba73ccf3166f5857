using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LightLib;
using MessageBus;
using SettingsStore;
using Xunit;

// 002_LightLib's start and end as MainWindow runs them (Start), without the window: its screens are
// WPF controls, so a recorder stands where they listen.
[Collection("router")]
public class StartTests
{
    [Fact]
    public void StartSetsUpSettingsSendsTheStartMessagesHandsOnArgumentsAndClosing()
    {
        var calls = 0;
        Start.Settings(new SynchronizationContext(), () => calls++);
        var rec = new LightLibTests.Listener();
        MessageRouter.Register(rec);
        try
        {
            Assert.True(File.Exists(AppSettings.configFile));
            AppSettings.GetChangedCallback().Invoke();
            Assert.Equal(1, calls);
            Start.Messages(new[] { "LightLib.exe", "a.fb2" });
            Assert.Equal(new[] { "init baseData", "init sourceData", "init favoriteData", "init filterData", "Modes LibraryMode", "Execute OpenFileArgs" },
                rec.seen.Select(m => m.action + " " + m.data));
            Assert.Equal(new[] { "a.fb2" }, (List<string>)rec.seen.Last().param);
            // A second instance leaves its arguments in this file (App) and ends; the first reads and removes it.
            File.WriteAllLines(AppSettings.GetArgsFile(), new[] { "LightLib.exe", "b.epub" });
            Start.ReadArgsFile();
            Assert.Equal(new[] { "b.epub" }, (List<string>)rec.seen.Last().param);
            Assert.False(File.Exists(AppSettings.GetArgsFile()));
            Start.Close();
            Assert.Equal(dataType.CloseProgram, rec.seen.Last().data);
            Assert.True(MainModel.IsClosing);
            // The start and the end are stamped on the settings' root.
            Assert.Equal(2, XDocument.Load(AppSettings.configFile).Root.Attributes().Count());
        }
        finally
        {
            MessageRouter.Unregister(rec);
            AppSettings.IsEnabled = false;
            MainModel.IsClosing = false;
        }
    }
}
