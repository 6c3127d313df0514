// Stand-in for Bass.Net's tag reader (not served here): tags are read for real with TagLibSharp.
using System;

namespace Un4seen.Bass.AddOn.Tags
{
    public class TAG_INFO
    {
        public string title = string.Empty;
        public string artist = string.Empty;
        public string album = string.Empty;
        /// <summary>In seconds.</summary>
        public double duration;
    }

    public static class BassTags
    {
        /// <summary>The tags of an audio file; null where the file cannot be read or holds no audio.</summary>
        public static TAG_INFO BASS_TAG_GetFromFile(string file)
        {
            try
            {
                using (TagLib.File media = TagLib.File.Create(file))
                {
                    if (media.Properties == null || (media.Properties.MediaTypes & TagLib.MediaTypes.Audio) == 0)
                        return null;
                    return new TAG_INFO
                    {
                        title = media.Tag.Title ?? string.Empty,
                        artist = media.Tag.JoinedPerformers ?? string.Empty,
                        album = media.Tag.Album ?? string.Empty,
                        duration = media.Properties.Duration.TotalSeconds
                    };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Copies the tags of an open stream into tags; false for an unknown stream.</summary>
        public static bool BASS_TAG_GetFromFile(int stream, TAG_INFO tags)
        {
            TAG_INFO found = Bass.GetTags(stream);
            if (found == null)
                return false;
            tags.title = found.title;
            tags.artist = found.artist;
            tags.album = found.album;
            tags.duration = found.duration;
            return true;
        }
    }
}
