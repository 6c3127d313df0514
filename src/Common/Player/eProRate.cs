/*
 * Lists selectable bitrates of 64, 128 or 192 kbps.
 */
namespace DalveVan.UI.Common.Player
{
    //  码率设置
    public enum eProRate
    {
        Kbps64 = 0,
        Kbps128 = 1,
        Kbps192 = 2
    }
}
