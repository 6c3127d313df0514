/*
 * Names a queued playback action: none, play or pause.
 */
namespace DalveVan.UI.Common.Enums
{
    /// <summary>
    /// 播放暂停
    /// </summary>
    public enum ePendingOperation
    {
        None = 0,
        Play = 1,
        Pause = 2
    }
}
