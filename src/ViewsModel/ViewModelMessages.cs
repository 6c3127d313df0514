namespace DalveVan.UI.ViewsModel
{
    /// <summary>
    /// viewmodel 语言
    /// </summary>
   public class ViewModelMessages
    {
        /// <summary>
        /// 更新信息
        /// </summary>
        public const string updateMsgCommand = "updateMsgCommand";
        /// <summary>
        /// 强制升级
        /// </summary>
        public const string MandatoryUpgradeCommand= "MandatoryUpgradeCommand";
        /// <summary>
        /// 关闭警告框
        /// </summary>
        public const string CloseWindowCommand = "CloseWindowCommand";
        /// <summary>
        /// 加载完成的计划开始监控计划
        /// </summary>
        public const string CheckPlanNowCommand = "CheckPlanNowCommand";
        /// <summary>
        /// 设置窗体标题
        /// </summary>
        public const string ChangeMainWindowTitle = "ChangeMainWindowTitle";
        /// <summary>
        /// 显示隐藏界面
        /// </summary>
        public const string ShowFrontCommand = "ShowFrontCommand";
        /// <summary>
        /// 下载歌曲
        /// </summary>
        public const string DownLoadCommand = "DownLoadCommand";
        /// <summary>
        /// 外部接口修改正在播放的歌曲.
        /// </summary>
        public const string UpdateCurrentSongInfoCommand = "UpdateCurrentSongInfoCommand";
        /// <summary>
        /// 登录
        /// </summary>
        public const string IsLoginCommand = "IsLoginCommand";

        /// <summary>
        /// Messenger tokens: senders and receivers must use the same string exactly, so renaming a
        /// value breaks delivery silently.
        /// </summary>
        public const string IsViewModelPlanChangeCommand = "IsViewModelPlanChangeCommand";
        /// <summary>
        /// 计划改变
        /// </summary>
        public const string IsPlanChangeCommand = "IsPlanChangeCommand";
        /// <summary>
        /// 登陆成功
        /// </summary>
        public const string LoginSuccessfulCommand = "LoginSuccessfulCommand";
        /// <summary>
        /// 忙
        /// </summary>
       public const string IsBusyCommand="IsBusyCommand";
        /// <summary>
        /// 空闲
        /// </summary>
        public const string IsFreeCommand = "IsFreeCommand";
        /// <summary>
        /// 设置忙标题
        /// </summary>
        public const string SetIsBusyTitleCommand = "SetIsBusyTitleCommand";
        /// <summary>
        /// 开始播放
        /// </summary>
        public const string StartPlayCommand = "StartPlayCommand";
     
        /// <summary>
        /// 开始播放网络歌曲
        /// </summary>
        public const string StartPlayInternetSongIndexCommand = "StartPlayInternetSongIndexCommand";

        /// <summary>
        /// 下一首歌
        /// </summary>
        public const string NextSongCommand = "NextSongCommand";
        /// <summary>
        /// 停止
        /// </summary>
        public const string StopCommand = "StopCommand";
        /// <summary>
        /// 通知列表界面加载歌曲数据
        /// </summary>
        public const string LoadDataCommand = "LoadDataCommand";
        /// <summary>
        /// 通知列表界面加载点歌列表
        /// </summary>
        public const string LoadPushDataCommand = "LoadPushDataCommand";
    }
    /// <summary>
    /// viewmodel 要做的动作
    /// </summary>
    public class ViewModelActions
    {
        /// <summary>
        /// 增加
        /// </summary>
        public const string Added = "Added";
        /// <summary>
        /// 删除
        /// </summary>
        public const string Removed = "Removed";
        /// <summary>
        /// 选择
        /// </summary>
        public const string Selected = "Selected";
        /// <summary>
        ///修改
        /// </summary>
        public const string Modified = "Modified";
    }
}
