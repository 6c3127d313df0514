using System.Runtime.Serialization;
using DalveVan.UI.Common.Entities;

namespace DalveVan.UI.Common.Music
{
    /// <summary>
    /// 播放计划列表的返回结果，result 为 0 表示成功
    /// </summary>
    public class getPlanMusicListResult
    {
        [DataMember]
        public int result { get; set; }

        [DataMember]
        public PlanMusicListInfo info { get; set; }
    }
}
