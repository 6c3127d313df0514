/*
 * Bindable record for one download link: a song title, its link address and its type, each empty
 * by default.
 */
using GalaSoft.MvvmLight;

namespace DalveVan.UI.ViewsModel
{
    public class DownloadLinksViewModel : ViewModelBase
    {
        string _title=string.Empty;
        /// <summary>
        /// 歌曲标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            // Set raises PropertyChanged only when the new value differs from the stored one.
            set { Set(() => Title, ref _title, value); }
        }
        string _link=string.Empty;
        /// <summary>
        /// 链接地址
        /// </summary>
        public string Link
        {
            get { return _link; }
            set { Set(() => Link, ref _link, value); }
        }
        string _type=string.Empty;
        /// <summary>
        /// 歌曲类型
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { Set(() => Type, ref _type, value); }
        }

    }
}
