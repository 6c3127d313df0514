/*
 * Common reply shape: an integer result code and an info text.
 */
using System.Runtime.Serialization;

namespace DalveVan.UI.Common
{
    public class BaseGetResult
    {
        [DataMember]
        public int result { get; set; }

        [DataMember]
        public string info { get; set; }
    }
}
