// Stand-in for Bass.Net (not served here): the members that AudioEngine calls, written from that caller.
// The sound device is not rebuilt. A stream is a handle whose length comes from the file's tags (read with
// TagLibSharp), whose position runs with the clock while it plays, and whose END syncs are called when the
// position reaches the length, so the player goes on to the next song.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Un4seen.Bass.AddOn.Tags;

namespace Un4seen.Bass
{
    public enum BASSInit { BASS_DEFAULT = 0 }

    public enum BASSFlag { BASS_DEFAULT = 0 }

    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }

    /// <summary>
    /// Bass.Net also has a stalled state, which this stub never reports: a stream here is only
    /// playing, paused or stopped.
    /// </summary>
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1, BASS_ACTIVE_PAUSED = 3 }

    public enum BASSSync { BASS_SYNC_END = 2 }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class BassNet
    {
        /// <summary>Bass.Net's registration only hides its splash; there is none here.</summary>
        public static void Registration(string email, string registrationKey)
        {
        }
    }

    public static class Utils
    {
        public static bool Is64Bit
        {
            get { return IntPtr.Size == 8; }
        }
    }

    /// <summary>Raises Tick every Interval milliseconds while started.</summary>
    public sealed class BASSTimer : IDisposable
    {
        private readonly System.Timers.Timer _timer = new System.Timers.Timer(50);

        public BASSTimer()
        {
            _timer.Elapsed += (s, e) => Tick?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Tick;

        public int Interval
        {
            get { return (int)_timer.Interval; }
            set { _timer.Interval = value; }
        }

        public void Start() { _timer.Start(); }

        public void Stop() { _timer.Stop(); }

        public void Dispose() { _timer.Dispose(); }
    }

    public static class Bass
    {
        /// <summary>Bytes a second of 44.1 kHz 16-bit stereo, for the byte positions BASS works in.</summary>
        private const double BytesPerSecond = 44100 * 4;

        private static readonly object Locker = new object();
        private static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        private static int _lastHandle;

        private sealed class Channel
        {
            public TAG_INFO Tags;
            public double Offset;
            public readonly Stopwatch Clock = new Stopwatch();
            public Timer EndTimer;
            public readonly List<KeyValuePair<SYNCPROC, IntPtr>> EndSyncs = new List<KeyValuePair<SYNCPROC, IntPtr>>();

            public double Position
            {
                get { return Math.Min(Tags.duration, Offset + Clock.Elapsed.TotalSeconds); }
            }
        }

        /// <summary>There is no native library to load.</summary>
        public static bool LoadMe(string path)
        {
            return true;
        }

        /// <summary>The stand-in device is always ready.</summary>
        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            return true;
        }

        /// <summary>A plugin handle for a plugin file that exists, else 0; formats come from TagLibSharp.</summary>
        public static int BASS_PluginLoad(string file)
        {
            return File.Exists(file) ? Interlocked.Increment(ref _lastHandle) : 0;
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            // The offset, length and flags are ignored, whereas BASS streams only the given span
            // of the file and applies the flags.
            return AddChannel(BassTags.BASS_TAG_GetFromFile(file));
        }

        /// <summary>Fetches the file once to read its tags; 0 where it cannot be fetched or is no audio.</summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            // BASS streams a URL in the background from the given offset and hands the downloaded
            // data to proc; this stub blocks until the whole file is fetched and ignores offset,
            // proc and user.
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(new Uri(url).AbsolutePath));
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, temp);
                }
                return AddChannel(BassTags.BASS_TAG_GetFromFile(temp));
            }
            catch (WebException)
            {
                return 0;
            }
            finally
            {
                File.Delete(temp);
            }
        }

        private static int AddChannel(TAG_INFO tags)
        {
            if (tags == null)
                return 0;
            lock (Locker)
            {
                int handle = Interlocked.Increment(ref _lastHandle);
                Channels[handle] = new Channel { Tags = tags };
                return handle;
            }
        }

        internal static TAG_INFO GetTags(int handle)
        {
            lock (Locker)
            {
                Channel channel;
                return Channels.TryGetValue(handle, out channel) ? channel.Tags : null;
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Locker)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel))
                    return false;
                channel.EndTimer?.Dispose();
                return Channels.Remove(handle);
            }
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            lock (Locker)
            {
                Channel channel;
                // BASS takes many sync types and returns a sync handle; this stub keeps only END
                // syncs, gives 0 for the rest and returns the count of END syncs.
                if (type != BASSSync.BASS_SYNC_END || !Channels.TryGetValue(handle, out channel))
                    return 0;
                channel.EndSyncs.Add(new KeyValuePair<SYNCPROC, IntPtr>(proc, user));
                return channel.EndSyncs.Count;
            }
        }

        /// <summary>There is no sound to set the volume of: true for a known stream.</summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            return GetTags(handle) != null;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (Locker)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel))
                    return false;
                if (restart || channel.Position >= channel.Tags.duration)
                {
                    channel.Offset = 0;
                    channel.Clock.Reset();
                }
                channel.Clock.Start();
                ScheduleEnd(handle, channel);
                return true;
            }
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (Locker)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel) || !channel.Clock.IsRunning)
                    return false;
                channel.Offset = channel.Position;
                channel.Clock.Reset();
                channel.EndTimer?.Dispose();
                channel.EndTimer = null;
                return true;
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (Locker)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel))
                    return BASSActive.BASS_ACTIVE_STOPPED;
                if (channel.Clock.IsRunning)
                    return BASSActive.BASS_ACTIVE_PLAYING;
                return channel.Offset > 0 && channel.Offset < channel.Tags.duration ? BASSActive.BASS_ACTIVE_PAUSED : BASSActive.BASS_ACTIVE_STOPPED;
            }
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            TAG_INFO tags = GetTags(handle);
            return tags == null ? -1 : (long)(tags.duration * BytesPerSecond);
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (Locker)
            {
                Channel channel;
                return Channels.TryGetValue(handle, out channel) ? (long)(channel.Position * BytesPerSecond) : -1;
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            lock (Locker)
            {
                Channel channel;
                if (!Channels.TryGetValue(handle, out channel) || seconds < 0 || seconds > channel.Tags.duration)
                    return false;
                bool playing = channel.Clock.IsRunning;
                channel.Offset = seconds;
                channel.Clock.Reset();
                if (playing)
                {
                    channel.Clock.Start();
                    ScheduleEnd(handle, channel);
                }
                return true;
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            // Bytes convert at the fixed 44.1 kHz 16-bit stereo rate for every stream, whereas
            // BASS uses each channel's own sample format.
            return GetTags(handle) == null || pos < 0 ? -1 : pos / BytesPerSecond;
        }

        /// <summary>Calls the END syncs when the rest of the stream has played.</summary>
        private static void ScheduleEnd(int handle, Channel channel)
        {
            channel.EndTimer?.Dispose();
            TimeSpan rest = TimeSpan.FromSeconds(channel.Tags.duration - channel.Position);
            channel.EndTimer = new Timer(state => EndReached(handle, channel), null, rest, Timeout.InfiniteTimeSpan);
        }

        private static void EndReached(int handle, Channel channel)
        {
            List<KeyValuePair<SYNCPROC, IntPtr>> syncs;
            lock (Locker)
            {
                if (channel.EndTimer == null || !Channels.ContainsKey(handle))
                    return;
                channel.Offset = channel.Tags.duration;
                channel.Clock.Reset();
                channel.EndTimer = null;
                syncs = new List<KeyValuePair<SYNCPROC, IntPtr>>(channel.EndSyncs);
            }
            for (int i = 0; i < syncs.Count; i++)
                syncs[i].Key(i + 1, handle, 0, syncs[i].Value);
        }
    }
}
