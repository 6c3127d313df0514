/*
 * Tests static helpers that turn audio files into PlayItem values, format durations, save and load
 * the playlist, and write mail errors to the log. Each instance works in its own temporary folder,
 * created in the constructor and deleted with its contents in Dispose. The class joins the
 * "Program" collection because it writes shared static state such as
 * SettingsInfo.ItemsAppPara.DownLoadUrl and MediaList.Items.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Helpers;
using DalveVan.UI.Common.User;
using DalveVan.UI.Model;
using Xunit;

namespace DalveVan.UI.Tests
{
    [Collection("Program")]
    public class PlayerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DalveVanPlayer-" + Guid.NewGuid().ToString("N"));

        public PlayerTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void LocalItemTakesTheTagsOrElseTheFileAndFolderNames()
        {
            string tagged = Path.Combine(_folder, "tagged.wav");
            ServerFixture.WriteWav(tagged, 75);
            // The tags are written with TagLib and saved before the engine reads the file.
            using (TagLib.File file = TagLib.File.Create(tagged))
            {
                file.Tag.Title = "晴天";
                file.Tag.Performers = new[] { "歌手" };
                file.Tag.Album = "专辑";
                file.Save();
            }
            PlayItem item = AudioEngine.GetLocalItem(tagged);
            // A 75-second file gives the duration text "01:15".
            Assert.Equal(new[] { "晴天", "歌手", "专辑", "01:15", tagged },
                new[] { item.Title, item.Artist, item.Album, item.Duration, item.Path });

            string plain = Path.Combine(_folder, "plain song.wav");
            ServerFixture.WriteWav(plain, 2);
            item = AudioEngine.GetLocalItem(plain);
            // Without tags, the title is the file name without its extension, the artist is empty
            // and the album is the name of the containing folder.
            Assert.Equal(new[] { "plain song", "", new DirectoryInfo(_folder).Name, "00:02" },
                new[] { item.Title, item.Artist, item.Album, item.Duration });

            string notAudio = Path.Combine(_folder, "notes.mp3");
            File.WriteAllText(notAudio, "this is no audio");
            // A file whose extension suggests audio but whose content is text gives null instead
            // of throwing.
            Assert.Null(AudioEngine.GetLocalItem(notAudio));
        }

        [Fact]
        public void DownloadedSongsTagsAreFoundByTheFileNameOfItsAddress()
        {
            SettingsInfo.ItemsAppPara.DownLoadUrl = _folder;
            ServerFixture.WriteWav(Path.Combine(_folder, "song.wav"), 3);
            // GetTags looks for the last segment of the address in the DownLoadUrl folder, so
            // song.wav is found and its 3 seconds reported.
            Assert.Equal(3, AudioEngine.GetTags("http://127.0.0.1/music/song.wav").duration);
            // No file named "song" exists in the folder, so the result is null.
            Assert.Null(AudioEngine.GetTags("http://127.0.0.1/music.d/song"));
        }

        [Fact]
        public void TimeTextsShowHoursOnlyFromAnHour()
        {
            Assert.Equal("01:15", AudioEngine.GetTime(75));
            // 3725 seconds is 1 hour, 2 minutes and 5 seconds, so hours appear only once the value
            // reaches an hour.
            Assert.Equal("01:02:05", AudioEngine.GetTime(3725));
        }

        [Fact]
        public void MiniTimeKeepsTheFraction()
        {
            // 2.7 seconds becomes 2700 milliseconds, not a value rounded to whole seconds.
            Assert.Equal(2700, AudioEngine.GetMiniTime(2.7));
        }

        [Fact]
        public void PlaylistIsSavedAndLoadedAndADamagedFileGivesAnEmptyList()
        {
            string path = Path.Combine(_folder, "list.xml");
            MediaList.Items = new ObservableCollection<PlayItem>
            {
                new PlayItem { Title = "a", Artist = "b", Album = "c", Path = @"D:\music\a.mp3", SortNum = 3 }
            };
            MediaList.Save(path);
            MediaList.Items = new ObservableCollection<PlayItem>();

            MediaList.Load(path);
            PlayItem item = Assert.Single(MediaList.Items);
            // ToString joins title, artist, album and path with semicolons, and SortNum survives
            // the round trip.
            Assert.Equal("a;b;c;D:\\music\\a.mp3", item.ToString());
            Assert.Equal(3, item.SortNum);

            // A truncated document must leave an empty list rather than throw or keep old items.
            File.WriteAllText(path, "<ArrayOfPlayItem><PlayItem>");
            MediaList.Load(path);
            Assert.Empty(MediaList.Items);
        }

        [Fact]
        public void SendMailWritesTheErrorToTheLog()
        {
            EmailServer.errorNum = 0;
            // A unique marker ensures the log check matches this call's entry and not an older
            // one.
            string marker = Guid.NewGuid().ToString();
            EmailServer.SendMail(marker);
            Assert.Contains("异常信息:" + marker, File.ReadAllText(LogHelper.GetInstance().FileName));
        }
    }
}
