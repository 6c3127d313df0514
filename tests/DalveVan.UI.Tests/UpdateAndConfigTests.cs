/*
 * Runs the Sparkle update check against a versioninfo.xml served from the fixture's music folder
 * and reports which Messenger command it sent, with its flag. Check writes the version file,
 * starts the loop and blocks until Receive records the message and sets the event. The tests cover
 * an older version, a newer mandatory one whose installer exists, and one whose installer is
 * missing. A last test checks that XmlHelper updates a node in place rather than adding another.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using DalveVan.AutoUpdate;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.Utils;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DalveVan.UI.Tests
{
    [Collection("Program")]
    public class UpdateAndConfigTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        /// <summary>
        /// Check waits on this event, and Receive sets it, so the wait works whether the message is
        /// sent during StartLoop or later on another thread.
        /// </summary>
        private readonly AutoResetEvent _received = new AutoResetEvent(false);
        private string _message;

        public UpdateAndConfigTests(ServerFixture fixture)
        {
            _fixture = fixture;
            Messenger.Default.Register<bool>(this, "updateMsgCommand", flag => Receive("updateMsgCommand " + flag));
            Messenger.Default.Register<bool>(this, "MandatoryUpgradeCommand", flag => Receive("MandatoryUpgradeCommand " + flag));
        }

        public void Dispose()
        {
            Messenger.Default.Unregister(this);
        }

        private void Receive(string message)
        {
            _message = message;
            _received.Set();
        }

        private string Check(string version, string installer)
        {
            // The version file names the version, an installer address under the server's music
            // path and a mandatory flag that is always true.
            File.WriteAllText(Path.Combine(_fixture.MusicFolder, "versioninfo.xml"), new XElement("versionInfo",
                new XElement("version", version), new XElement("url", _fixture.Server.Url + "music/" + installer),
                new XElement("mandatory", true)).ToString());
            new Sparkle(_fixture.Server.Url + "music/versioninfo.xml").StartLoop(true, true);
            // After 20 seconds without a message the test fails instead of hanging.
            Assert.True(_received.WaitOne(TimeSpan.FromSeconds(20)));
            return _message;
        }

        [Fact]
        public void UpdateDownloadsANewerMandatoryInstallerAndAsksTheWindowToStartIt()
        {
            // A version older than the program reports no update.
            Assert.Equal("updateMsgCommand False", Check("0.0.0.1", "none.exe"));

            string installer = "DalveVanSetup-" + Guid.NewGuid().ToString("N") + ".exe";
            File.WriteAllText(Path.Combine(_fixture.MusicFolder, installer), "installer");
            try
            {
                // A newer mandatory version with an existing installer is downloaded to the temp
                // folder, its file name is recorded under "updateSoftwareFileName", and the window
                // is asked to start it.
                Assert.Equal("MandatoryUpgradeCommand True", Check("99.0.0.0", installer));
                Assert.Equal("installer", File.ReadAllText(Path.Combine(Path.GetTempPath(), installer)));
                Assert.Equal(installer, UniqueKeyCode.GetLastUpdateInfo("updateSoftwareFileName"));

                // When the installer address does not exist, the check falls back to reporting an
                // update with flag true.
                Assert.Equal("updateMsgCommand True", Check("99.0.0.0", "missing.exe"));
            }
            finally
            {
                // The installer copy lives in the shared temp folder, so it is removed here.
                File.Delete(Path.Combine(Path.GetTempPath(), installer));
            }
        }

        [Fact]
        public void ConfigNodesAreCreatedThenUpdated()
        {
            string file = Path.Combine(_fixture.Root, "Config-" + Guid.NewGuid().ToString("N") + ".xml");
            XmlHelper.CreateOrUpdateXmlNodeByXPath(file, "Root/Config", "ShopName", "old");
            XmlHelper.CreateOrUpdateXmlNodeByXPath(file, "Root/Config", "TerminalId", "1001");
            // Writing ShopName a second time changes the existing node, so the file keeps a single
            // Config element holding both values.
            XmlHelper.CreateOrUpdateXmlNodeByXPath(file, "Root/Config", "ShopName", "new");

            XElement config = Assert.Single(XDocument.Load(file).Root.Elements("Config"));
            Assert.Equal(new[] { "new", "1001" }, new[] { (string)config.Element("ShopName"), (string)config.Element("TerminalId") });
        }
    }
}
