/*
 * One playlist entry, saved with the list by XmlSerializer, which writes the public read/write
 * properties such as the download status.
 */
using System;
using DalveVan.UI.Common.Enums;

namespace DalveVan.UI.Model
{
    [Serializable]
    public class PlayItem
    {
        private eDownLoadStatus _downLoadStatus;

        public long SortNum { get; set; }
        public string musicInfoId { get; set; }

        public string Title { get; set; }

        public string Artist { get; set; }

        public string Album { get; set; }

        public string Duration { get; set; }

        public string Path { get; set; }

        public bool IsEnableUrl { get; set; }

        public eDownLoadStatus DownLoadStatus
        {
            get { return _downLoadStatus; }
            set { _downLoadStatus = value; }
        }

        /// <summary>
        /// Gives the text MediaList.Search matches against; null parts become empty, e.g. Title
        /// "A", Artist null, Album "B", Path "c.mp3" gives "A;;B;c.mp3".
        /// </summary>
        public override string ToString()
        {
            return Title + ";" + Artist + ";" + Album + ";" + Path;
        }
    }
}
