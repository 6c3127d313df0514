/*
 * Backs the login window. The constructor can prefill the shop name and activation code from saved
 * settings. SubmitCommand validates them, registers the machine with the server on a background
 * task, then handles the result on the UI thread. Success and account-in-arrears both count as
 * logged in: loginHandle closes the window, copies the credentials into the shared settings
 * objects and saves them when SystemConfig.IsSave is set, and LoginSuccessfulCommand is broadcast.
 * Any other result shows a message, clears ActiveCode and ends the busy state.
 */
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.Enums;
using DalveVan.UI.Common.User;
using DalveVan.UI.Common.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows;

namespace DalveVan.UI.ViewsModel
{
    public class LoginViewModel : ViewModelBase
    {
        /// <summary>
        /// When true, the constructor copies the saved shop name and activation code into the form.
        /// </summary>
        bool IsLogin;
        public LoginViewModel(bool IsLogin)
        {
            this.IsLogin = IsLogin;
            checkIsLogin();
        }

        private void checkIsLogin()
        {
            if (IsLogin)
            {
                ShopName = Properties.Settings.Default.ShopName;
                ActiveCode = Properties.Settings.Default.ActiveCode;
            }
        }

        string _shopName=string.Empty;
        /// <summary>
        /// 账户
        /// </summary>
        public string ShopName
        {
            get { return _shopName; }
            set
            {
                Set(() => ShopName, ref _shopName, value);
            }
        }
        /// <summary>
        /// 密码
        /// </summary>
        string _activeCode = string.Empty;
        public string ActiveCode
        {
            get { return _activeCode; }
            set
            {
                Set(() => ActiveCode, ref _activeCode, value);
            }
        }
        /// <summary>
        /// 新用户登陆次数大于40首的就是新用户
        /// </summary>
        bool _isCheckNewUser = true;
        public bool IsCheck_NewUser
        {
            get { return _isCheckNewUser; }
            set
            {
                Set(() => IsCheck_NewUser, ref _isCheckNewUser, value);
                // Sets IsCheck_OldUser to the opposite value on every assignment, so the pair
                // stays exclusive when changed through this property.
                if (value)
                {
                    IsCheck_OldUser = false;
                }
                else
                {
                    IsCheck_OldUser = true;
                }
            }
        }
        bool _isCheck_OldUser;
        public bool IsCheck_OldUser
        {
            get { return _isCheck_OldUser; }
            set { Set(() => IsCheck_OldUser, ref _isCheck_OldUser, value); }
        }
        /// <summary>
        /// 设置忙提示
        /// </summary>
        bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                Set(() => IsBusy, ref _isBusy, value);
            }
        }

        #region 登录
        RelayCommand<Window> _submitCommand;
        /// <summary>
        /// 登录
        /// </summary>
        public RelayCommand<Window> SubmitCommand
        {
            get
            {
                // Created on first access and cached, so the view binds the same command instance
                // each time.
                return _submitCommand
                    ?? (_submitCommand = new RelayCommand<Window>(
                    (p) =>
                    {
                        // The shop name is stored in three places before validation, so it is
                        // recorded even when CheckData then stops the login.
                        SettingsInfo.ItemsAppPara.CurrentShopName =ShopName;
                        ApplicationParameter.tempShopName = ShopName;
                        Properties.Settings.Default.ShopName = ShopName;
                        // CheckData returns true when input is missing, so true here means stop.
                        if (CheckData())
                        {
                            return;
                        }
                        // IsBusy is cleared again by loginHandle on success, or by each failure
                        // branch and the exception handler.
                        IsBusy = true;
                        System.Threading.Tasks.Task.Factory.StartNew(
                         () =>
                         {
                             try
                             {
                                 Int32 result = -1;
                                 //获取ip
                                 string thisIp = IPAddress.GetLocalIP();
                                 //获取机器码
                                 var pcCode = UniqueKeyCode.Value();
                                 // Dashes are removed from the machine code. If that leaves
                                 // nothing, the GUID saved at an earlier login is used instead.
                                 string UUID = pcCode.Replace("-", "");
                                 SystemConfig.PcCodeNum = pcCode;
                                 if (string.IsNullOrEmpty(UUID))
                                 {
                                     if (!string.IsNullOrEmpty(Properties.Settings.Default.UserGUID))
                                     {
                                         UUID = Properties.Settings.Default.UserGUID;
                                     }
                                 }
                                 if (string.IsNullOrEmpty(UUID))
                                 {
                                     MessageBox.Show("注册唯一编码为空，请重新安装软件！");
                                 }
                                 Properties.Settings.Default.ActiveCode = ActiveCode;
                                 SystemConfig.ShopName = ShopName;
                                 SystemConfig.ActiveCode = ActiveCode;
                               
                                 //用户在此登录
                                 result = ConnectionService.GetInstance().RegeditPlayShop(thisIp, UUID, ShopName, ActiveCode.Trim());
                                 // The user type and identity are recorded in SettingsInfo before
                                 // the result is checked, whatever the server answered.
                                 SettingsInfo._itemsUser.IsNewUser = IsCheck_NewUser;
                                 SettingsInfo._itemsUser.UUID = UUID;
                                 SettingsInfo._itemsUser.LocalIp = thisIp;
                                 // Result handling is moved to the UI thread because it closes the
                                 // window, shows messages and changes bound properties.
                                 Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                 {
                                     switch (result)
                                     {
                                         case (int)eRegeditErrorType.Success:
                                             // loginHandle runs before IsLogin is set and the
                                             // success message is sent, so the window is already
                                             // closed when listeners react.
                                             loginHandle(p, UUID, "");
                                             SystemConfig.IsLogin = true;
                                             // Only the first UUID to log in successfully is kept
                                             // as the saved GUID; later ones don't overwrite it.
                                             if (string.IsNullOrEmpty(Properties.Settings.Default.UserGUID))
                                             {
                                                 Properties.Settings.Default.UserGUID = UUID;
                                             }

                                             GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, ViewModelMessages.LoginSuccessfulCommand);
                                             break;
                                         // Arrears still logs in after the warning, in the same
                                         // way as success apart from the message.
                                         case (int)eRegeditErrorType.AccountArrears:
                                             MessageBox.Show("账号欠费！");
                                             loginHandle(p, UUID, "");
                                             if (string.IsNullOrEmpty(Properties.Settings.Default.UserGUID))
                                             {
                                                 Properties.Settings.Default.UserGUID = UUID;
                                             }
                                             SystemConfig.IsLogin = true;
                                             GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<bool>(true, ViewModelMessages.LoginSuccessfulCommand);
                                             break;
                                         case (int)eRegeditErrorType.ErrorName:
                                             MessageBox.Show("账号错误！");
                                             IsBusy = false;
                                             // Clearing the code makes the user type it again; the
                                             // shop name is kept.
                                             ActiveCode = string.Empty;
                                             break;
                                         case (int)eRegeditErrorType.PasswordError:
                                             MessageBox.Show("密码错误！");
                                             IsBusy = false;
                                             ActiveCode = string.Empty;
                                             break;
                                         case (int)eRegeditErrorType.internetError:
                                             MessageBox.Show("连接登录服务异常，请稍后再登录！");
                                             IsBusy = false;
                                             ActiveCode = string.Empty;
                                             break;
                                         default:
                                             MessageBox.Show("其他错误！！");
                                             IsBusy = false;
                                             ActiveCode = string.Empty;
                                             break;
                                     }

                                 }));
                             }
                             catch (Exception ex)
                             {
                                 // An exception in the background work is shown and mailed on the
                                 // UI thread, and IsBusy is reset so the form can be used again.
                                 Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                 {
                                     MessageBox.Show("登录查询异常，请与管理员联系！" + ex.ToString());
                                     IsBusy = false;

                                     Common.EmailServer.SendMail("Login" + ex.ToString());
                                 }));
                             }
                         }).ContinueWith(t =>
                         {
                             try
                             {
                                 // Reading Exception marks the faulted task's exception as
                                 // observed, so it isn't raised later as an unobserved task
                                 // exception.
                                 var aggException = t.Exception;
                             }
                             catch (Exception) { }
                         }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                    }));
            }
        }

        /// <summary>
        /// Called on the UI thread from the result switch, with the window passed to SubmitCommand.
        /// </summary>
        private void loginHandle(Window p, string uuid,string mac)
        {
            //关闭登陆界面
            p.Close();
            // This block runs only after the current dispatcher work item, the caller's switch
            // case, has finished. So Save below runs first, and it stores the ShopName and
            // ActiveCode already written to Settings earlier in SubmitCommand.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Common.User.SettingsInfo.ItemsUser.ShopName = ShopName;
                Common.User.SettingsInfo.ItemsUser.Password= ActiveCode;
                
                Properties.Settings.Default.ShopName = ShopName;
                Properties.Settings.Default.ActiveCode = ActiveCode;
                SystemConfig.ShopName = ShopName;
                SystemConfig.ActiveCode = ActiveCode;
                SystemConfig.PcCodeNum = uuid;
            }));
            SettingsInfo.ItemsAppPara.pcCodeNum = uuid.Trim();
            // Settings and user info are written to disk only when saving is enabled; otherwise
            // nothing is saved here.
            if (SystemConfig.IsSave)
            {
                Properties.Settings.Default.Save();
                Common.Utils.CommonTools.SaveUserInfo();
            }
            // Ends the busy state started in SubmitCommand.
            IsBusy = false;
        }
        #endregion

        #region 取消
        RelayCommand<Window> _cancelCommand;
        /// <summary>
        /// 取消
        /// </summary>
        public RelayCommand<Window> CancelCommand
        {
            get
            {
                return _cancelCommand
                    ?? (_cancelCommand = new RelayCommand<Window>(
                    (p) =>
                    {
                        // Closes the window passed as the command parameter, without touching any
                        // saved values.
                        p.Close();
                    }));
            }
        }
        #endregion

        #region 设置账号类型
        RelayCommand<string> _groupUserCheckCommand;
        /// <summary>
        /// 设置账号类型（新账号，老账户）
        /// </summary>
        public RelayCommand<string> GroupUserCheckCommand
        {
            get
            {
                return _groupUserCheckCommand
                    ?? (_groupUserCheckCommand = new RelayCommand<string>(
                    (p) =>
                    {
                        // "1" selects a new account; any other value, including null, selects an
                        // existing one.
                        if (p == "1")
                        {
                            IsCheck_NewUser = true;
                        }
                        else
                        {
                            IsCheck_NewUser = false;
                        }
                    }));
            }
        }
        #endregion



        #region 检查数据是否输入合法
        /// <summary>
        /// 检查数据是否输入合法
        /// </summary>
        /// <returns></returns>
        public bool CheckData()
        {
            // Shows a message only for the first missing field and returns true, meaning the input
            // is not valid.
            if (string.IsNullOrEmpty(ShopName))
            {
                MessageBox.Show("请输入店铺名称");
                return true;
            }
            if (string.IsNullOrEmpty(ActiveCode))
            {
                MessageBox.Show("请输入激活码");
                return true;
            }
            return false;
        }
        #endregion
    }
}
