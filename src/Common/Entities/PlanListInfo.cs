using System.Runtime.Serialization;

namespace DalveVan.UI.Common.Entities
{
    /// <summary>
    /// 终端状态：推送开关（0为打开）、计划ID、计划时间、歌曲最后更新时间
    /// </summary>
    public class PlanListInfo
    {
        [DataMember]
        public string pushStatus { get; set; }

        [DataMember]
        public string planId { get; set; }

        [DataMember]
        public string planTime { get; set; }

        [DataMember]
        public string lastMusicUpdate { get; set; }
    }
}
