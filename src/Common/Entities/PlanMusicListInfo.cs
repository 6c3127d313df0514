using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalveVan.UI.Common.Entities
{
    /// <summary>
    /// 播放计划：中断时的播放位置、进度和歌曲列表
    /// </summary>
    public class PlanMusicListInfo
    {
        [DataMember]
        public string playingPos { get; set; }

        [DataMember]
        public string playSeek { get; set; }

        [DataMember]
        public List<MusicInfo> musicList { get; set; }
    }
}
