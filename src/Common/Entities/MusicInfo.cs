using System.Runtime.Serialization;

namespace DalveVan.UI.Common.Entities
{
    /// <summary>
    /// 计划或推送列表中的一首歌曲
    /// </summary>
    public class MusicInfo
    {
        /// <summary>
        /// 歌曲ID
        /// </summary>
        [DataMember]
        public string musicInfoId { get; set; }

        /// <summary>
        /// 播放顺序
        /// </summary>
        [DataMember]
        public long sortNum { get; set; }

        /// <summary>
        /// 歌曲名称
        /// </summary>
        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// 歌手
        /// </summary>
        [DataMember]
        public string singer { get; set; }

        /// <summary>
        /// 专辑
        /// </summary>
        [DataMember]
        public string album { get; set; }

        /// <summary>
        /// 歌曲文件地址
        /// </summary>
        [DataMember]
        public string url { get; set; }
    }
}
