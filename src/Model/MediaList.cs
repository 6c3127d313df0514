/*
 * Static playlist: an ObservableCollection of PlayItem saved to and loaded from XML with
 * XmlSerializer. Search and Sort act on the collection's default view, so bound lists filter and
 * sort without the collection itself changing. Setting CurrentItem removes any search filter. Save
 * and Load swallow their errors, and Load falls back to an empty list when the file cannot be
 * read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Xml;
using System.Xml.Serialization;
using DalveVan.UI.Common.Music;

namespace DalveVan.UI.Model
{
    public class MediaList
    {
        /// <summary>
        /// The default view belongs to one collection instance; assigning Items or loading a new
        /// list gives a fresh view without the earlier filter or sort.
        /// </summary>
        private static ObservableCollection<PlayItem> _items = new ObservableCollection<PlayItem>();
        private static PlayItem _currentItem;

        public static ObservableCollection<PlayItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public static PlayItem CurrentItem
        {
            get { return _currentItem; }
            set
            {
                _currentItem = value;

                // Clear any search filters on the list when a song is playing.
                if (CollectionViewSource.GetDefaultView(_items).Filter != null)
                    CollectionViewSource.GetDefaultView(_items).Filter = null;
            }
        }

        public static string SortBy { get; set; }

        public static ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// FileMode.Create truncates an existing file, so a failure during serializing can leave a
        /// partly written file; the error is swallowed.
        /// </summary>
        public static void Save(string path)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(ObservableCollection<PlayItem>));
                using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create))
                {
                    serializer.Serialize(stream, _items);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A missing file leaves the current list untouched; an open, read or parse error replaces
        /// it with an empty list.
        /// </summary>
        public static void Load(string path)
        {
            try
            {
                if (!System.IO.File.Exists(path)) return;
                var serializer = new XmlSerializer(typeof(ObservableCollection<PlayItem>));
                using (var stream = System.IO.File.OpenRead(path))
                {
                    try
                    {
                        using (var reader = XmlReader.Create(stream))
                        {
                            _items = (ObservableCollection<PlayItem>)serializer.Deserialize(reader);
                        }
                    }
                    catch //加载序列文件错误，重置列表
                    {
                        _items = new ObservableCollection<PlayItem>();
                    }
                }
            }
            catch (Exception ex)
            {
                _items = new ObservableCollection<PlayItem>();
            }
        }

        /// <summary>
        /// Only the exact empty string clears the filter; " " filters for items whose text contains
        /// a space.
        /// </summary>
        public static void Search(string search)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(_items);
            if (search == string.Empty)
            {
                view.Filter = null;
                return;
            }

            // Matches case-insensitively against PlayItem.ToString, i.e.
            // "Title;Artist;Album;Path", so "beat" also finds an item whose path holds "Beat".
            view.Filter = obj => (obj as PlayItem).ToString().ToLower().Contains(search.ToLower());
        }

        /// <summary>
        /// SortBy names a PlayItem property such as "Title"; the earlier sort is cleared, so only
        /// one sort key is active.
        /// </summary>
        public static void Sort()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(_items);
            SortDescription sort = new SortDescription(SortBy, SortDirection);
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(sort);
        }
    }
}
