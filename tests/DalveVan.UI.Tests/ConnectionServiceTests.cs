/*
 * Exercises ConnectionService against the TerminalServer that ServerFixture starts, checking how
 * replies fill the program's static settings (SettingsInfo.ItemsAppPara, SystemConfig,
 * Settings.Default) and that calls to an address where nothing listens fail quietly. Each test
 * instance starts from a fresh ApplicationParameter and its own song folder, and records Messenger
 * reload commands in _messages so a test can check which ones were sent and how often. Tests that
 * change Settings.Default.TerminalId put it back in a finally block, because every class in the
 * "Program" collection sees the same static state. Some tests use the shared singleton, others
 * build instances aimed at the fixture or at a dead port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.Entities;
using DalveVan.UI.Common.Music;
using DalveVan.UI.Common.User;
using DalveVan.UI.Common.Utils;
using DalveVan.UI.Properties;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DalveVan.UI.Tests
{
    /// <summary>
    /// Joining the "Program" collection makes xUnit run these tests one at a time and hand them the
    /// same ServerFixture instance.
    /// </summary>
    [Collection("Program")]
    public class ConnectionServiceTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        /// <summary>
        /// This is the singleton whose ApiURLS the ServerFixture constructor already pointed at the
        /// test server.
        /// </summary>
        private readonly ConnectionService _service = ConnectionService.GetInstance();
        /// <summary>
        /// Names of reload commands in the order they arrive; tests compare the whole list to prove
        /// a command came exactly once.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        public ConnectionServiceTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // A fresh parameter object keeps values from an earlier test, such as PlanId or
            // playing lists, from changing this test's outcome.
            SettingsInfo.ItemsAppPara = new ApplicationParameter();
            // A unique folder under the fixture root means a song downloaded by one test cannot
            // count as already present in another; it goes away when the fixture deletes its root.
            SystemConfig.SaveSongsPath = Path.Combine(fixture.Root, "songs-" + Guid.NewGuid().ToString("N"));
            // The messenger holds its actions weakly: these capture only this, which the test keeps alive.
            Messenger.Default.Register<string>(this, "LoadDataCommand", o => _messages.Add("LoadDataCommand"));
            Messenger.Default.Register<string>(this, "LoadPushDataCommand", o => _messages.Add("LoadPushDataCommand"));
        }

        public void Dispose()
        {
            // Without this, later test instances would keep adding messages to this instance's
            // list through the messenger.
            Messenger.Default.Unregister(this);
        }

        [Fact]
        public void StatusFillsOnlyBlankValuesAndOnlyFromTheFirstReply()
        {
            var service = new ConnectionService { ApiURLS = _fixture.Server.Url };
            // A blank PlanId and a non-blank planTime let the test show that only blank values are
            // filled from the reply.
            SettingsInfo.ItemsAppPara.PlanId = "";
            SettingsInfo.ItemsAppPara.planTime = "kept";

            var status = service.GetPlayStatus(_fixture.TerminalId);
            Assert.Equal(status.info.planId, SettingsInfo.ItemsAppPara.PlanId);
            Assert.Equal(status.info.lastMusicUpdate, SettingsInfo.ItemsAppPara.lastMusicUpdate);
            // planTime already held "kept", so the reply leaves it alone.
            Assert.Equal("kept", SettingsInfo.ItemsAppPara.planTime);

            string song = Path.Combine(_fixture.MusicFolder, "new-" + Guid.NewGuid().ToString("N") + ".wav");
            // A new file in the server's music folder makes the next status report carry a
            // different planId, which the check on the second reply depends on.
            ServerFixture.WriteWav(song, 1);
            try
            {
                SettingsInfo.ItemsAppPara.lastMusicUpdate = "";
                // On this second call on the same instance, lastMusicUpdate is blank again, yet
                // the assertions below expect it to stay empty and PlanId to keep the first
                // reply's value.
                var later = service.GetPlayStatus(_fixture.TerminalId);
                Assert.NotEqual(status.info.planId, later.info.planId);
                Assert.Equal(status.info.planId, SettingsInfo.ItemsAppPara.PlanId);
                Assert.Equal("", SettingsInfo.ItemsAppPara.lastMusicUpdate);
            }
            finally
            {
                // The file is removed so other tests see the music folder as the fixture built it.
                File.Delete(song);
            }

            var dead = new ConnectionService { ApiURLS = ServerFixture.DeadUrl() };
            // With nothing listening, GetPlayStatus returns null; the two calls after it only have
            // to return without throwing.
            Assert.Null(dead.GetPlayStatus(_fixture.TerminalId));
            dead.GetTerminalDayPlan(_fixture.TerminalId);
            dead.GetDayPlanListDetail("1");
        }

        [Fact]
        public void HeartbeatAndVersionAreLeftOnTheServer()
        {
            SystemConfig.playingPos = 4;
            SystemConfig.Volume = 0.5;
            SystemConfig.NetInfo = 2;
            // These four values are what the heartbeat sends; the server side is then checked for
            // position 4, volume "7" and a WifiName of "2_1" built from NetInfo and DownInfo.
            SystemConfig.DownInfo = 1;

            Assert.True(_service.SendPlayingSongPos(_fixture.TerminalId, 0, 0));
            var terminal = _fixture.Server.GetTerminal(_fixture.TerminalId);
            Assert.Equal(new object[] { 4, "7", "2_1" }, new object[] { terminal.PlayingPos, terminal.Volume, terminal.WifiName });
            // The position is read back from the server, so 4 proves the round trip.
            Assert.Equal(4, _service.GetPlayingSongPos(_fixture.TerminalId));

            // An empty terminal id makes the send fail and the read give 0.
            Assert.False(_service.SendPlayingSongPos("", 0, 0));
            Assert.Equal(0, _service.GetPlayingSongPos(""));

            string terminalId = Settings.Default.TerminalId;
            // SendVersionToServer takes the terminal id from Settings.Default, so it is switched
            // to the fixture's terminal and restored in finally.
            Settings.Default.TerminalId = _fixture.TerminalId;
            terminal.SoftVersion = null;
            try
            {
                Assert.True(_service.SendVersionToServer());
                Assert.Equal(SystemConfig.GetVersion().Replace(".", ""), terminal.SoftVersion);
            }
            finally
            {
                Settings.Default.TerminalId = terminalId;
            }
        }

        [Fact]
        public void FailedBindingGivesTheServersCodeAndKeepsTheStoredTerminal()
        {
            string terminalId = Settings.Default.TerminalId;
            Settings.Default.TerminalId = _fixture.TerminalId;
            try
            {
                // An empty code gives -2, an unknown one 2, and the code the fixture already used
                // to bind PC-1 gives 3 when PC-2 tries it.
                Assert.Equal(-2, _service.RegeditPlayShop("127.0.0.1", "PC-2", "shop", ""));
                Assert.Equal(2, _service.RegeditPlayShop("127.0.0.1", "PC-2", "shop", "UNKNOWN"));
                Assert.Equal(3, _service.RegeditPlayShop("127.0.0.1", "PC-2", "shop", ServerFixture.ActivationCode));
                // None of the failed bindings may overwrite the stored terminal id.
                Assert.Equal(_fixture.TerminalId, Settings.Default.TerminalId);
            }
            finally
            {
                Settings.Default.TerminalId = terminalId;
            }
        }

        [Fact]
        public void PushedSongsArriveOnce()
        {
            string pushed = Path.Combine(_fixture.MusicFolder, "push", "pushed-" + Guid.NewGuid().ToString("N") + ".wav");
            ServerFixture.WriteWav(pushed, 1);

            // With push status "0" the list is fetched: one pushed song and exactly one
            // LoadPushDataCommand.
            _service.getPushMusicList(_fixture.TerminalId, "0");
            MusicInfo song = Assert.Single(SettingsInfo.ItemsAppPara.CurrentPushPlayingList.info.musicList);
            Assert.Equal(Path.GetFileName(pushed), _service.GetNameNoPathByFullName(song.url));
            Assert.Equal(new[] { "LoadPushDataCommand" }, _messages);

            // Status "1" and an unreachable server must both leave the message list at its single
            // entry.
            _service.getPushMusicList(_fixture.TerminalId, "1");
            new ConnectionService { ApiURLS = ServerFixture.DeadUrl() }.getPushMusicList(_fixture.TerminalId, "1");
            Assert.Single(_messages);
        }

        [Fact]
        public void ErrorReportNamesAnUnknownShopAndNeedsATerminalId()
        {
            // Counting first lets the check ignore errors posted earlier in the run.
            int before = _fixture.Server.Errors.Count;
            _service.postAddSoftError(_fixture.TerminalId, "", "出错了");
            var error = _fixture.Server.Errors.Skip(before).Single();
            // A blank shop name is reported as "pc未知".
            Assert.Equal(new[] { _fixture.TerminalId, "pc未知", "出错了" }, new[] { error.TerminalId, error.SoftCode, error.ErrorMsg });

            _service.postAddSoftError("", "shop", "no id");
            new ConnectionService { ApiURLS = ServerFixture.DeadUrl() }.postAddSoftError(_fixture.TerminalId, "shop", "no server");
            // The report without a terminal id and the one to a dead server add nothing, so the
            // count grows by exactly one.
            Assert.Equal(before + 1, _fixture.Server.Errors.Count);
        }

        [Fact]
        public void DownloadPutsTheSongInTheSongFolderOnce()
        {
            string url = _fixture.Server.Url + "music/a.wav";
            // The dead address comes first and the working one second; order 1 picks the second
            // entry, so orders count from zero.
            SettingsInfo.ItemsAppPara.CurrentPlayingList = PlanOf(ServerFixture.DeadUrl() + "music/x.wav", url);
            string file = Path.Combine(SystemConfig.SaveSongsPath, "a.wav");

            Assert.True(_service.DownloadMp3ByOrder(1));
            Assert.True(_service.IsExistFile(_service.GetNameNoPathByFullName(url)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_fixture.MusicFolder, "a.wav")), File.ReadAllBytes(file));

            // Overwriting the downloaded file shows that a second download of an existing song
            // leaves it untouched and still returns true.
            File.WriteAllText(file, "already here");
            Assert.True(_service.DownloadMp3ByOrder(1));
            Assert.Equal("already here", File.ReadAllText(file));

            // Order 0 points at the dead address and order 2 is past the end of the two-entry
            // list, so both fail.
            Assert.False(_service.DownloadMp3ByOrder(0));
            Assert.False(_service.DownloadMp3ByOrder(2));
            // Name extraction also handles local paths with backslashes.
            Assert.Equal("x.wav", _service.GetNameNoPathByFullName(@"D:\songs\x.wav"));
        }

        [Fact]
        public void SavedInformationIsReadBackWithoutTheServer()
        {
            SettingsInfo.ItemsAppPara.TerminalId = "2042";
            SettingsInfo.ItemsAppPara.PlanId = "7";
            SettingsInfo.ItemsAppPara.planTime = "2026-12-01 08:00:00";
            SettingsInfo.ItemsAppPara.lastMusicUpdate = "2026-12-01 07:00:00";
            SettingsInfo.ItemsAppPara.pushStatus = "1";
            SettingsInfo.ItemsAppPara.CurrentPlayingList = PlanOf("http://127.0.0.1/music/a.wav");
            SystemConfig.playingPos = 5;
            // SaveUserInfo writes these values to files under CommonTools._dataFolder, which the
            // fixture placed in its temporary root.
            CommonTools.SaveUserInfo();

            string terminalId = Settings.Default.TerminalId;
            // Clearing the in-memory values means the assertions below can only pass by reading
            // the saved files.
            SettingsInfo.ItemsAppPara = new ApplicationParameter();
            SystemConfig.playingPos = 0;
            try
            {
                // Reading the saved id also sets Settings.Default.TerminalId, which is why it is
                // restored in finally.
                Assert.True(_service.GetJSON_RegeditID());
                Assert.Equal("2042", Settings.Default.TerminalId);
                Assert.True(_service.GetPlayStatusFromJSON());
                Assert.Equal(new[] { "7", "2026-12-01 08:00:00", "2026-12-01 07:00:00", "1" }, new[] {
                    SettingsInfo.ItemsAppPara.PlanId, SettingsInfo.ItemsAppPara.planTime,
                    SettingsInfo.ItemsAppPara.lastMusicUpdate, SettingsInfo.ItemsAppPara.pushStatus });
                Assert.Equal(5, _service.GetPlayingSongPosByJSON());
                Assert.True(_service.GetSoundNameFromJSON());
                Assert.Equal("http://127.0.0.1/music/a.wav", SettingsInfo.ItemsAppPara.CurrentPlayingList.info.musicList.Single().url);
                // Loading the saved song list sends LoadDataCommand once.
                Assert.Equal(new[] { "LoadDataCommand" }, _messages);

                // Once the data folder is deleted, each read reports failure, or 0 for the
                // position.
                CommonTools.DeleteFilesAndFolders(CommonTools._dataFolder);
                Assert.False(_service.GetJSON_RegeditID());
                Assert.False(_service.GetSoundNameFromJSON());
                Assert.Equal(0, _service.GetPlayingSongPosByJSON());
            }
            finally
            {
                Settings.Default.TerminalId = terminalId;
            }
        }

        /// <summary>
        /// Builds a plan whose music list holds one entry per address, in the given order, with
        /// only url set.
        /// </summary>
        private static getPlanMusicListResult PlanOf(params string[] urls)
        {
            return new getPlanMusicListResult
            {
                info = new PlanMusicListInfo { musicList = urls.Select(u => new MusicInfo { url = u }).ToList() }
            };
        }
    }
}
