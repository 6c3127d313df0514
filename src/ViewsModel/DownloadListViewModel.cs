/*
 * Bindable row for one download: its title, its progress and a status code in Tag, whose values
 * are listed on that property.
 */
using GalaSoft.MvvmLight;

namespace DalveVan.UI.ViewsModel
{
    public class DownloadListViewModel : ViewModelBase
    {
        double _progress;
        public double Progress
        {
            get { return _progress; }
            // Progress is passed through as given; no range is enforced here.
            set { Set(() => Progress, ref _progress, value); }
        }
        string _title=string.Empty;
        /// <summary>
        /// 歌曲标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }
        int _tag;
        /// <summary>
        /// 0 表示进行，-1标志已完成，-2表示出现问题，-3为多次下载都没有结果
        /// </summary>
        public int Tag
        {
            get { return _tag; }
            set { Set(() => Tag, ref _tag, value); }
        }
    }
}
