namespace DalveVan.UI.Common.Enums
{
    /// <summary>
    /// 下载状态
    /// </summary>
    public enum eDownLoadStatus
    {
        /// <summary>
        /// Pending is 0, so a default value means waiting for download.
        /// </summary>
        Pending = 0,           //Waiting for a thread to go download this sound
        DownLoading = 1,       //Currently downloading
        Done = 2,                //Done downloading
    }
}
