/*
 * Wraps the BASS audio library to play one song at a time from a file or URL, and to read song
 * tags. The constructor loads the native library, initialises the default output device and loads
 * the plugins. Load or LoadURL frees the previous stream, opens a new one into the shared _stream
 * handle, hooks an end sync and applies the stored volume, then calls Play. While a song plays, a
 * 500 ms timer raises PositionChanged. Pause and the end-of-song callback stop that timer, and
 * playback failures are reported by sending a NextSongCommand message. The static helpers derive
 * titles, extensions and tag data from paths and format durations.
 */
using static Un4seen.Bass.AddOn.Tags.BassTags;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Tags;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using DalveVan.UI.Common;
using DalveVan.UI.Common.User;
using DalveVan.UI.Common.Utils;

namespace DalveVan.UI.Model
{
    public class AudioEngine
    {
        /// <summary>
        /// Handle of the current BASS stream. It is 0 before the first load or after a failed
        /// create, and it is replaced on every Load or LoadURL.
        /// </summary>
        int _stream;
        /// <summary>
        /// Ticks every 500 ms while a song plays, to push the position to PositionChanged.
        /// </summary>
        BASSTimer _timer;
        /// <summary>
        /// Volume is kept here so it can be applied to each new stream, because the BASS volume
        /// attribute belongs to one channel.
        /// </summary>
        double _volume;
        /// <summary>
        /// Kept in a field so the callback delegate handed to native BASS stays referenced, and is
        /// not collected while the end sync can still fire.
        /// </summary>
        SYNCPROC _syncEnd;
        /// <summary>
        /// Plugin handles returned by BASS_PluginLoad. Each is 0 if its plugin failed to load or
        /// the device did not initialise.
        /// </summary>
        int _wmaPlugIn;
        int _flacPlugIn;

        /// <summary>
        /// Listeners receive the position in seconds, as read from Position.
        /// </summary>
        public event PositionChangedHandler PositionChanged;
        public event EventHandler MediaEnded;
        public event EventHandler MediaStarted;

        public delegate void PositionChangedHandler(double position);

        /// <summary>
        /// 设置声音音量
        /// </summary>
        public double Volume
        {
            get { return _volume; }
            set
            {
                _volume = value;
                // Applied to the current stream at once; BASS treats 0 as silent and 1 as full
                // level. If no stream is open yet, the stored value still takes effect at the next
                // Load.
                Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, (float)_volume);
            }
        }

        /// <summary>
        /// 获取总长度
        /// </summary>
        public double Length
        {
            get
            {
                // BASS reports length in bytes. BASS_ChannelBytes2Seconds converts using the
                // stream's own sample format, so the result only makes sense for the stream that
                // was measured.
                long length = Bass.BASS_ChannelGetLength(_stream) - 1;
                return Bass.BASS_ChannelBytes2Seconds(_stream, length);
            }
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        public double Position
        {
            get
            {
                long position = Bass.BASS_ChannelGetPosition(_stream) - 1;
                return Bass.BASS_ChannelBytes2Seconds(_stream, position);
            }
            set
            {
                // Seeks by seconds through the double overload, so no byte conversion is needed
                // here, unlike in the getter.
                Bass.BASS_ChannelSetPosition(_stream, value);
            }
        }

        /// <summary>
        /// 是否正在播放
        /// </summary>
        public bool IsPlaying
        {
            // Paused, stalled and stopped channels all read as not playing.
            get { return Bass.BASS_ChannelIsActive(_stream) == BASSActive.BASS_ACTIVE_PLAYING; }
        }

        /// <summary>
        /// 获取文件的标签
        /// </summary>
        public TAG_INFO Tags
        {
            get
            {
                TAG_INFO tagInfo = new TAG_INFO();
                // Returns null rather than an empty TAG_INFO when BASS cannot read tags from the
                // stream.
                return BassTags.BASS_TAG_GetFromFile(_stream, tagInfo) ? tagInfo : null;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="handle">指定窗口</param>
        public AudioEngine(IntPtr handle)
        {
            BassNet.Registration("registered.user@example.com", "YOUR_BASS_REGISTRATION_KEY");
            // Directory of the entry assembly's main module, used as the base for the native
            // library path and the plugin paths.
            var appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().GetModules()[0].FullyQualifiedName);
            // Picks the app setting that matches the process bitness, so the 32-bit or 64-bit
            // native build is loaded.
            var appKey = Un4seen.Bass.Utils.Is64Bit ? "Bass.LibraryPathX64" : "Bass.LibraryPathX86";
            Bass.LoadMe(System.IO.Path.Combine(appDir, ConfigurationManager.AppSettings[appKey]));

            // Plugins load only if the default device initialises at 44100 Hz; the plugins are
            // in the same subfolder of appDir as the native library.
            if (Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEFAULT, handle))
            {
                //插件路径
                string wmaPlugInPath = Path.Combine(appDir, ConfigurationManager.AppSettings[appKey], "basswma.dll");
                _wmaPlugIn = Bass.BASS_PluginLoad(wmaPlugInPath);
                string flacPlugInPath = Path.Combine(appDir, ConfigurationManager.AppSettings[appKey], "bassflac.dll");
                _flacPlugIn = Bass.BASS_PluginLoad(flacPlugInPath);
            };

            // Bound once here and reused for every stream's end sync.
            _syncEnd = new SYNCPROC(MusicEnded);
            _timer = new BASSTimer();
            // 500 ms means listeners see the position update twice a second.
            _timer.Interval = 500;
            _timer.Tick += TimerSeek_Tick;
        }

        void TimerSeek_Tick(object sender, EventArgs e)
        {
            // Reads Position from the current stream on each tick.
            if (PositionChanged != null) PositionChanged(Position);
        }

        /// <summary>
        /// 播放路径为Path的音乐
        /// </summary>
        /// <param name="path">音乐文件路径</param>
        public void Load(string path)
        {
            // Freeing the old stream first keeps a single stream open. The sync and the volume
            // must be set again on the new handle because both belong to a channel. An exception
            // sends an empty string on NextSongCommand, and the report mail is queued on the UI
            // dispatcher.
            try
            {
                // Release the previous song
                Bass.BASS_StreamFree(_stream);
                // Create a new sound stream
                _stream = Bass.BASS_StreamCreateFile(path, 0, 0, BASSFlag.BASS_DEFAULT);
                // A 0 handle means the file could not be opened or decoded. The "error" message
                // asks for the next song, and nothing is played.
                if (_stream == 0)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("error",ViewsModel.ViewModelMessages.NextSongCommand);
                    return;
                }

                // Set a synchronizer to know when the playback finish
                Bass.BASS_ChannelSetSync(_stream, BASSSync.BASS_SYNC_END, 0, _syncEnd, IntPtr.Zero);
                // Set volume
                Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, (float)_volume);

                // Play
                Play();
            }
            catch (Exception ex)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", ViewsModel.ViewModelMessages.NextSongCommand);
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Common.EmailServer.SendMail("Load(歌曲)" + ex.ToString());
                }));
            }
        }
        /// <summary>
        /// 播放路径为Path的音乐
        /// </summary>
        /// <param name="path">音乐文件路径</param>
        public void LoadURL(string path)
        {
            // Same steps as Load, but for a network stream. Here the exception path both sends the
            // message and mails the report from the UI dispatcher.
            try
            {
                // Release the previous song
                Bass.BASS_StreamFree(_stream);
                // Create a new sound stream
                _stream = Bass.BASS_StreamCreateURL(path, 0, BASSFlag.BASS_DEFAULT, null, IntPtr.Zero);
                if (_stream == 0)
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("error", ViewsModel.ViewModelMessages.NextSongCommand);
                    return;
                }

                // Set a synchronizer to know when the playback finish
                Bass.BASS_ChannelSetSync(_stream, BASSSync.BASS_SYNC_END, 0, _syncEnd, IntPtr.Zero);
                // Set volume
                Bass.BASS_ChannelSetAttribute(_stream, BASSAttribute.BASS_ATTRIB_VOL, (float)_volume);

                // Play
                Play();
            }
            catch (Exception ex)
            {
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", ViewsModel.ViewModelMessages.NextSongCommand);
                    Common.EmailServer.SendMail("加载网络歌曲" + ex.ToString());

                }));
            }
        }

        /// <summary>
        /// 当正在播放的歌曲播放结束触发的事件
        /// </summary>
        private void MusicEnded(int handle, int channel, int data, IntPtr user)
        {
            // Frees the finished stream before MediaEnded listeners load the next one. _stream
            // keeps the freed handle until that next load.
            Bass.BASS_StreamFree(_stream);
            // The stream is gone: stop reporting its position until Play starts the next one.
            _timer.Stop();
            // The sender is null and no data is passed, so listeners only learn that playback
            // ended.
            if (MediaEnded != null) MediaEnded(null, EventArgs.Empty);
        }

        /// <summary>
        /// 歌曲开始播放
        /// </summary>
        /// <returns></returns>
        public bool Play()
        {
            try
            {
                // A restart value of false resumes a paused stream from its current position
                // instead of starting over.
                bool playOK = Bass.BASS_ChannelPlay(_stream, false);
                if (playOK)
                {
                    if (MediaStarted != null) MediaStarted(null, EventArgs.Empty);
                    // Reports the position at once, so listeners don't wait up to 500 ms for the
                    // first tick.
                    TimerSeek_Tick(null, EventArgs.Empty);
                    _timer.Start();
                }
                if (!playOK)
                {
                    // A failed play is reported the same way as a failed load, by requesting the
                    // next song.
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string>("", ViewsModel.ViewModelMessages.NextSongCommand);
                }
                return playOK;
            }
            catch (Exception)
            {
                // An exception is reported as a failed play, and no message is sent.
                return false;
            }

        }

        /// <summary>
        /// 暂停歌曲播放
        /// </summary>
        /// <returns></returns>
        public bool Pause()
        {
            try
            {
                var pauseOK = Bass.BASS_ChannelPause(_stream);
                if (pauseOK)
                {
                    // The timer stops only when the pause took effect, so position updates
                    // continue if BASS refused the pause.
                    _timer.Stop();
                }

                return pauseOK;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// 获取时间(时：分：秒)
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static string GetTime(double seconds)
        {
            // Example: 125 seconds gives 02:05, and 3725 seconds gives 01:02:05.
            return GetTime(TimeSpan.FromSeconds(seconds));
        }
        /// <summary>
        /// 获取时间 毫秒
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static long GetMiniTime(double seconds)
        {
            // Truncates toward zero: 1.2345 seconds gives 1234.
            return (long)(seconds * 1000);
        }

        /// <summary>
        /// 获取时间(时：分：秒)
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static string GetTime(TimeSpan time)
        {
            // Hours are shown only once the duration reaches one hour.
            if (time.Hours > 0)
            {
                return time.ToString(@"hh\:mm\:ss");
            }
            else
            {
                return time.ToString(@"mm\:ss");
            }
        }

        /// <summary>
        /// 扩展名前的点的位置；路径最后一段没有点（没有扩展名）时为路径长度
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetExtensionDotIndex(string path)
        {
            // Example: C:\music\song.mp3 gives 13. For C:\music\a.b\song the last dot comes before
            // the last backslash, so the result is the length, 17. Both separators are checked, so
            // either style of path works.
            int dot = path.LastIndexOf(".");
            return dot > path.LastIndexOf("\\") && dot > path.LastIndexOf("/") ? dot : path.Length;
        }

        /// <summary>
        /// 获取歌曲的标签
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TAG_INFO GetTags(string path)
        {
            // Keeps only the file name of path and reads tags from a file of that name in the
            // download folder, not from path itself. Example: C:\music\song.mp3 gives the title
            // song (start after the backslash at 8, length 13-8-1 = 4) and the extension mp3, so
            // the tags come from song.mp3 under DownLoadUrl.
            string savePath = SettingsInfo.ItemsAppPara.DownLoadUrl;
            string _title = "";
            string _extension = "";
            if (path.Contains("\\"))
            {
                _title = path.Substring(path.LastIndexOf("\\") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                // Math.Min keeps the start index inside the string when there is no extension. For
                // C:\music\song the dot index is 13, the length, so the extension comes out empty
                // instead of Substring throwing.
                _extension = path.Substring(Math.Min(GetExtensionDotIndex(path) + 1, path.Length));
            }
            else
            {
                // With no backslash the forward slash is used. If there is neither, LastIndexOf
                // returns -1 and the whole name before the dot is taken, so song.mp3 gives song.
                _title = path.Substring(path.LastIndexOf("/") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                _extension = path.Substring(Math.Min(GetExtensionDotIndex(path) + 1, path.Length));
            }
            // The dot is added back only when there was an extension, so a name without one gets
            // no trailing dot.
            string _fileName = _extension == "" ? _title : _title + "." + _extension;
            path = System.IO.Path.Combine(savePath, _fileName);
            return BassTags.BASS_TAG_GetFromFile(path);
        }
        /// <summary>
        /// 获取歌曲的标签
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public PlayInfo GetInfo(string path)
        {
            string savePath = SettingsInfo.ItemsAppPara.DownLoadUrl;
            // A configured SaveSongsPath replaces the default download folder when the local path
            // is built.
            if (!string.IsNullOrWhiteSpace(Common.SystemConfig.SaveSongsPath))
            {
                //下载保存路径
                savePath = Common.SystemConfig.SaveSongsPath;
            }
            string _title = "";
            string _extension = "";
            if (path.Contains("\\"))
            {
                _title = path.Substring(path.LastIndexOf("\\") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                _extension = path.Substring(Math.Min(GetExtensionDotIndex(path) + 1, path.Length));
            }
            else
            {
                _title = path.Substring(path.LastIndexOf("/") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                _extension = path.Substring(Math.Min(GetExtensionDotIndex(path) + 1, path.Length));
            }
            string _fileName = _extension == "" ? _title : _title + "." + _extension;
            path = System.IO.Path.Combine(savePath, _fileName);
            TAG_INFO tagInfo = GetTags(path);
            PlayInfo info = new PlayInfo();

            // Title, artist and album come from the current list item, not from tags. The rebuilt
            // path only supplies the fallback title, which is its file name without the extension.
            info.Title = MediaList.CurrentItem.Title;
            if (info.Title == string.Empty)
            {
                string _fileTitle = "";
                if (path.Contains("\\"))
                {
                    _fileTitle = path.Substring(path.LastIndexOf("\\") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                }
                else
                {
                    _fileTitle = path.Substring(path.LastIndexOf("/") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                }
                info.Title = _fileTitle;
            }
            info.Artist = MediaList.CurrentItem.Artist;
            info.Album = MediaList.CurrentItem.Album;
            return info;
        }

        /// <summary>
        /// 将音乐文件包装成PlayItem
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static PlayItem GetItem(string path)
        {
            // Tags come from the copy in the download folder (see GetTags), while Path keeps the
            // path as given.
            var tag = GetTags(path);
            if (tag == null)
            {
                //这个文件不是音频文件
                return null;
            }
            PlayItem item = new PlayItem();
            item.Path = path;
            item.Title = tag.title;
            if (item.Title == string.Empty)
            {
                //没有标签，将文件名作为标题
                string _title = "";
                if (path.Contains("\\"))
                {
                    _title = path.Substring(path.LastIndexOf("\\") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                }
                else
                {
                    _title = path.Substring(path.LastIndexOf("/") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                }
                item.Title = _title;
            }
            item.Artist = tag.artist;
            item.Album = tag.album;
            if (item.Album == string.Empty)
            {
                //没有专辑信息，将文件所属文件夹的名称作为专辑名
                item.Album = new DirectoryInfo(System.IO.Path.GetDirectoryName(path)).Name;
            }
            // The duration in seconds is shown as mm:ss or hh:mm:ss.
            item.Duration = GetTime(tag.duration);
            return item;
        }
        /// <summary>
        /// 将音乐文件包装成PlayItem
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static PlayItem GetLocalItem(string path)
        {
            // Same as GetItem, except that the tags are read from path itself.
            var tag = GetLocalTags(path);
            if (tag == null)
            {
                //这个文件不是音频文件
                return null;
            }
            PlayItem item = new PlayItem();
            item.Path = path;
            item.Title = tag.title;
            if (item.Title == string.Empty)
            {
                //没有标签，将文件名作为标题
                string _title = "";
                if (path.Contains("\\"))
                {
                    _title = path.Substring(path.LastIndexOf("\\") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                }
                else
                {
                    _title = path.Substring(path.LastIndexOf("/") + 1, GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                }
                item.Title = _title;
            }
            item.Artist = tag.artist;
            item.Album = tag.album;
            if (item.Album == string.Empty)
            {
                //没有专辑信息，将文件所属文件夹的名称作为专辑名
                item.Album = new DirectoryInfo(System.IO.Path.GetDirectoryName(path)).Name;
            }
            item.Duration = GetTime(tag.duration);
            return item;
        }
        /// <summary>
        /// 获取歌曲的标签
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static TAG_INFO GetLocalTags(string path)
        {
            // Returns null when tags can't be read from the file.
            return BassTags.BASS_TAG_GetFromFile(path);
        }
        /// <summary>
        /// 是否识别该歌曲格式
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CheckUrlIsEnable(string url)
        {
            try
            {
                // A network check through InternetBase gates the URL test. If it fails, the URL is
                // reported unusable without being requested.
                if (InternetBase.CheckUrlIsEnable(""))
                {
                    try
                    {
                        // Opening and disposing the response stream is enough to show the URL can
                        // be read. Any failure returns false.
                        using (new System.Net.WebClient().OpenRead(url))
                        {
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Net.WebException)
            {
                return false;
            }
        }

    }
}
