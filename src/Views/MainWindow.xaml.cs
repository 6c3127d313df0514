/*
 * Runs the main player window: it owns an AudioEngine, binds the MediaList play queue to the song
 * list, and turns messenger commands into playback, busy-indicator, login and upgrade actions.
 * Songs reach the engine through StartToPlay, Load(PlayItem) and Load(string). The string overload
 * uses SystemConfig.IsLocalData to choose between a local file, a copy already in the song folder
 * and a streamed URL. Engine events move the seek slider, and MediaEnded picks the next song from
 * a pending plan change, repeat, shuffle or list order. SystemConfig and SettingsInfo.ItemsAppPara
 * are state shared across the program, and most UI changes are queued on the dispatcher so that
 * code on other threads can trigger them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DalveVan.AutoUpdate;
using DalveVan.UI.Common;
using DalveVan.UI.Common.Api;
using DalveVan.UI.Common.User;
using DalveVan.UI.Common.Utils;
using DalveVan.UI.Model;
using DalveVan.UI.Properties;
using DalveVan.UI.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;

namespace DalveVan.UI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// When true the position text shows elapsed time, and when false it shows the remaining
        /// time with a leading minus sign; ButtonTextPosition_Click flips it.
        /// </summary>
        Boolean _normalPosition = true;
        /// <summary>
        /// True while the user drags the seek thumb, so AudioEngine_PositionChanged does not
        /// overwrite the value being dragged.
        /// </summary>
        Boolean _isSeeking;
        /// <summary>
        /// Single brush assigned as the window background in LoadSettings; ChangeColor animates its
        /// Color, so the same instance must stay in place for colour changes to show.
        /// </summary>
        SolidColorBrush _background = new SolidColorBrush(Colors.Black);
        ConnectionService _connectionService;
        LastFM _lastFM;
        public System.Timers.Timer timer;
        AudioEngine _audioEngine;
        private bool IsConnected = true;

        private bool IsLogin;
        private int TimeOut;
        private bool IsFileExist;
        private bool IsPlanChange;
        /// <summary>
        /// Counts streamed loads since the last download request; once it passes 3, Load(string)
        /// checks connectivity and, on success, sends DownLoadCommand and resets it to 0.
        /// </summary>
        private long checkDownLoadNum;
        /// <summary>
        /// Set from updateMsgCommand; when true, btnCheckUpdate_Click first looks for the
        /// downloaded installer in the temp folder instead of starting the updater.
        /// </summary>
        private bool IsHandUpdate;
        /// <summary>
        /// 本次添加文件夹是否已清空播放列表
        /// </summary>
        private bool _isFolderListCleared;

        /// <summary>
        /// The order of calls matters: InitializeComponent must run before LoadSettings, which
        /// touches MusicList and the title brush. The view model is created and this window's
        /// messenger handlers are registered before CheckIsLogin, so a logged-in start broadcasts
        /// IsLoginCommand only after both exist.
        /// </summary>
        public MainWindow(Boolean _IsLogin)
        {

             
            this.IsLogin = _IsLogin;
            LoadEngines();
            InitializeComponent();
            LoadSettings();
            this.DataContext = new MainViewModel(IsLogin);
            this.Title = "店音管家";
            RegisterMessage();
            CheckIsLogin(_IsLogin);
            txt_CompanyInfo_Bottom.Text = txt_copyRight.Text = string.Format("© {0} 示例软件 示例软件工作室 版权所有", DateTime.Now.Year.ToString());


        }
        /// <summary>
        /// For a logged-in user, hides the prompt, relabels the account button, sets the global
        /// SystemConfig.IsLogin and broadcasts IsLoginCommand. Otherwise it only shows the login
        /// prompt; it never resets SystemConfig.IsLogin to false.
        /// </summary>
        private void CheckIsLogin(Boolean _IsLogin)
        {
            IsLogin = _IsLogin;
            if (_IsLogin)
            {
                this.txt_loginMsg.Visibility = Visibility.Hidden;
                this.txt_loginMsg.Text = "";
                this.resetDataLogin.Content = "账号";
                SystemConfig.IsLogin = true;
                Messenger.Default.Send<Boolean>(IsLogin, "IsLoginCommand");
            }
            else
            {
                this.txt_loginMsg.Visibility = Visibility.Visible;
                this.txt_loginMsg.Text = "亲，尚未登录，请点击登录/注册";
            }
        }

        /// <summary>
        /// Undoes HideMinimized: shows the window again, restores it to normal size and brings it
        /// to the front. ShowFrontCommand calls it.
        /// </summary>
        public void ShowFront()
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();

        }
        /// <summary>
        /// Minimizing raises StateChanged, and Window_StateChanged calls this again; the repeated
        /// Hide on a hidden window has no further effect.
        /// </summary>
        public void HideMinimized()
        {
            this.WindowState = WindowState.Minimized;
            Hide();
        }
        /// <summary>
        /// Handlers that touch controls are wrapped in Dispatcher.BeginInvoke where senders may run
        /// on other threads. Several of them share IsPlanChange, IsHandUpdate and the MediaList
        /// queue with the engine event handlers.
        /// </summary>
        public void RegisterMessage()
        {
            // true shows the manual-upgrade notice and arms IsHandUpdate; false hides the notice
            // and disarms it.
            Messenger.Default.Register<Boolean>(this, "updateMsgCommand", msgFlag =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (msgFlag)
                    {
                        txt_updateMsg.Text = "自动升级失败，请点击‘版本升级’按钮，双击安装新版文件，谢谢！";
                        txt_updateMsg.Visibility = Visibility.Visible;
                        
                    }
                    else
                    {
                        txt_updateMsg.Text = "";
                        txt_updateMsg.Visibility = Visibility.Hidden;
                    }
                    IsHandUpdate = msgFlag;
                }));

            });
            // A mandatory upgrade passes flag true, which makes updateHandle stop playback,
            // disable the play, update and open buttons, and hide the window.
            Messenger.Default.Register<Boolean>(this, "MandatoryUpgradeCommand", flag =>
            {   
                Dispatcher.BeginInvoke(new Action(() =>{
                    updateHandle(flag);
                }));

            });
            Messenger.Default.Register<string>(this, "ChangeMainWindowTitle", title =>
            {
                this.Title = title;

            });
            Messenger.Default.Register<string>(this, "ShowFrontCommand", o => ShowFront());
            Messenger.Default.Register<string>(this, "UpdateCurrentSongInfoCommand", o => getCurrentSongIndexAndTime());
            // Pauses rather than stops, so the loaded song and its position stay put; the play
            // icon changes only when Pause reports success.
            Messenger.Default.Register<string>(this, "StopCommand", o =>
            {

                if (_audioEngine.IsPlaying)
                {
                    if (_audioEngine.Pause())
                    {
                        ImagePlayPause.Source = new BitmapImage(new Uri("/DalveVan.UI;component/Images/play.png", UriKind.Relative));
                    }
                }
            });    
            // When a song is playing, the switch is deferred: AudioEngine_MediaEnded sees
            // IsPlanChange and restarts from the first item. When nothing is playing, the switch
            // happens at once.
            Messenger.Default.Register<Boolean>(this, "IsPlanChangeCommand", changeFlag =>
            {
                if (_audioEngine.IsPlaying)
                {//设置标志位，当前播放的结束后，就重新获取播放列表
                    IsPlanChange = true;
                }
                else
                {
                    StartToPlay("");
                }


            });
            Messenger.Default.Register<Boolean>(this, "LoginSuccessfulCommand", isLogin =>
            {
                CheckIsLogin(isLogin);
            });

            Messenger.Default.Register<String>(this, "StartPlayCommand", localPath =>
            {
                    StartToPlay(localPath);
            });
            Messenger.Default.Register<int>(this, "StartPlayInternetSongIndexCommand", songIndex =>
            {
                try
                {
                    // Only indexes strictly between 0 and Count load directly; 0, negatives and
                    // out-of-range values fall back to StartToPlay(""), which also plays the first
                    // item. For example, with 4 items index 2 plays the third song and index 4
                    // restarts from the first.
                    if (songIndex > 0 && songIndex < MediaList.Items.Count && MediaList.Items.Count > 0)
                    {

                        Load(MediaList.Items[songIndex]);
                    }
                    else
                    {
                        StartToPlay("");
                    }
                }
                catch
                {
                    StartToPlay("");
                }

            });

            Messenger.Default.Register<string>(this, "IsBusyCommand", o =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusyLoading.IsBusy = true;
                }));
            });
            Messenger.Default.Register<string>(this, "IsFreeCommand", o =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsBusyLoading.IsBusy = false;
                }));
            });
            Messenger.Default.Register<string>(this, "SetIsBusyTitleCommand", title =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        title = "请稍等，数据加载中...";
                    }
                    IsBusyLoading.BusyContent = title;
                }));
            });

            // Advances one past the current item. IndexOf returns -1 when there is no current
            // item, so the first item is chosen.
            Messenger.Default.Register<string>(this, "NextSongCommand", msg =>
            {
                var index = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
                if (index < MediaList.Items.Count)
                {
                    try
                    {
                        if (MediaList.Items.Count > 0)
                        {
                            Load(MediaList.Items[index]);
                        }

                    }
                    catch
                    {

                    }

                }
                else
                {
                    try
                    {
                        // Past the end it wraps to the first item. When the sender reports
                        // "error", it wraps only if the list has more than one item, so a lone
                        // failing song is not loaded again.
                        if (MediaList.Items.Count > 0 && msg != "error")
                        {
                            Load(MediaList.Items[0]);
                        }
                        else
                        {
                            if (MediaList.Items.Count > 1 && msg == "error")
                            {
                                Load(MediaList.Items[0]);
                            }
                        }
                    }
                    catch
                    {

                    }

                }

            });
        }
        /// <summary>
        /// An empty path makes the first queue item current and loads it through Load(PlayItem),
        /// which also updates the selection. A non-empty path goes straight to Load(string) and
        /// leaves CurrentItem unchanged. An empty queue does nothing.
        /// </summary>
        private void StartToPlay(String localPath)
        {
            if (MediaList.Items.Count > 0)
            {
                if (String.IsNullOrEmpty(localPath))
                {
                    MediaList.CurrentItem = MediaList.Items.First();
                    Load(MediaList.CurrentItem);
                }
                else
                {
                    Load(localPath);
                }

            }

        }
        private void ButtonMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
        }

        /// <summary>
        /// Hides the window whenever it is minimized, whether by the title button, HideMinimized or
        /// the system.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                HideMinimized();
            }
        }

        private void ButtonTextPosition_Click(object sender, RoutedEventArgs e)
        {
            _normalPosition = !_normalPosition;


        }

        /// <summary>
        /// The stored volume is read back from the engine rather than taken from the slider, so
        /// SystemConfig keeps whatever value the engine accepted.
        /// </summary>
        private void SliderVolume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            _audioEngine.Volume = e.NewValue;
            SystemConfig.Volume = _audioEngine.Volume;
        }

        private void SliderSeek_DragStarted(object sender, DragStartedEventArgs e)
        {
            _isSeeking = true;
        }

        /// <summary>
        /// The engine seeks only once, on release, rather than on every value change during the
        /// drag.
        /// </summary>
        private void SliderSeek_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _isSeeking = false;
            _audioEngine.Position = SliderSeek.Value;
        }

        /// <summary>
        /// Values below 1 are not saved as the resume position. In remaining mode, with Maximum 200
        /// and value 50, the text is "-" followed by GetTime(150).
        /// </summary>
        private void SliderSeek_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (e.NewValue >= 1)
            {
                SettingsInfo.ItemsAppPara.playSeek = AudioEngine.GetMiniTime(e.NewValue).ToString();
            }
            if (_normalPosition)
            {
                TextPosition.Text = AudioEngine.GetTime(e.NewValue);

            }
            else
            {
                TextPosition.Text = "-" + AudioEngine.GetTime(SliderSeek.Maximum - e.NewValue);
            }
        }

        /// <summary>
        /// The icon shows the action available next: the play image while paused and the pause
        /// image while playing. It changes only when the engine call reports success.
        /// </summary>
        private void ButtonPlayPause_Click(object sender, RoutedEventArgs e)
        {
            if (_audioEngine.IsPlaying)
            {
                if (_audioEngine.Pause())
                {
                    ImagePlayPause.Source = new BitmapImage(new Uri("/DalveVan.UI;component/Images/play.png", UriKind.Relative));
                }
            }
            else
            {
                if (_audioEngine.Play())
                {
                    ImagePlayPause.Source = new BitmapImage(new Uri("/DalveVan.UI;component/Images/pause.png", UriKind.Relative));
                }
            }
        }



        /// <summary>
        /// Works only in local mode and stops at the first item without wrapping; IndexOf of a
        /// missing item gives -1 - 1 = -2, so nothing loads.
        /// </summary>
        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            if (SystemConfig.IsLocalData)
            {
                var index = MediaList.Items.IndexOf(MediaList.CurrentItem) - 1;
                if (index >= 0)
                {

                    Load(MediaList.Items[index]);
                }
            }
        }

        /// <summary>
        /// Works only in local mode and stops at the last item without wrapping.
        /// </summary>
        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            if (SystemConfig.IsLocalData)
            {
                var index = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
                if (index < MediaList.Items.Count)
                {

                    Load(MediaList.Items[index]);
                }

            }

        }

        /// <summary>
        /// Clears the queue and plays the chosen file by path; the file is not added to MediaList,
        /// so next, previous and end-of-song logic see an empty list.
        /// </summary>
        private void ButtonOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "Music files|*.mp3;*.wav;*.wma;*.ogg;*.aiff;*.flac;*.aac";
            if (openFile.ShowDialog() == true)
            {
                MediaList.Items.Clear();
                SystemConfig.IsLocalData = true;
                Load(openFile.FileName);
            }
        }

        /// <summary>
        /// The double-clicked element's DataContext gives the list row's PlayItem; clicks that
        /// resolve to no PlayItem are ignored, and so are all clicks outside local mode.
        /// </summary>
        private void ListItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (SystemConfig.IsLocalData)
            {
                PlayItem item = (e.OriginalSource as FrameworkElement).DataContext as PlayItem;
                if (item != null)
                    Load(item);
            }

        }

        private void MusicList_Drop(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Passes FileNames, so AddFiles receives an array even for one chosen file.
        /// </summary>
        private void ButtonAddFiles_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Filter = "音乐文件|*.mp3;*.wav;*.wma;*.ogg;*.aiff;*.flac;*.aac";
            openFile.Multiselect = false;
            if (openFile.ShowDialog() == true)
            {
                AddFiles(openFile.FileNames);
            }
        }

        private void TextBoxSearch_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void ButtonAddFolder_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "添加音乐文件夹";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddFolder(dialog.SelectedPath);

            }
        }

        private void ButtonRemove_Click(object sender, RoutedEventArgs e)
        {

        }


        private void ButtonMore_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonSortBy_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonSortDirection_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only the setting is written; Default_PropertyChanged reacts to the Background change and
        /// calls ChangeColor, so picking a swatch and loading saved settings share one path.
        /// </summary>
        private void ListBoxColors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (e.AddedItems.Count > 0)
            {
                System.Windows.Shapes.Rectangle rect = e.AddedItems[0] as System.Windows.Shapes.Rectangle;
                Settings.Default.Background = rect.Fill.ToString();
            }

        }

        /// <summary>
        /// Runs before InitializeComponent, so the engine and its event wiring exist before any
        /// control event handler can use _audioEngine.
        /// </summary>
        private void LoadEngines()
        {
            _audioEngine = new AudioEngine(new WindowInteropHelper(this).Handle);
            _audioEngine.PositionChanged += AudioEngine_PositionChanged;
            _audioEngine.MediaEnded += AudioEngine_MediaEnded;
            _audioEngine.MediaStarted += AudioEngine_MediaStarted;


            _lastFM = new LastFM();
        }

        /// <summary>
        /// Applies the saved colour to the window and subscribes to later setting changes. Setting
        /// ItemsSource to MediaList.Items makes the song list show queue changes without copying.
        /// </summary>
        private void LoadSettings()
        {
            this.Background = _background;
            ChangeColor(Settings.Default.Background);

            Settings.Default.PropertyChanged += Default_PropertyChanged;
            MusicList.ItemsSource = MediaList.Items;
        }

        void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Background":
                    ChangeColor(Settings.Default.Background);
                    break;
                case "Slideshow":
                    break;
            }
        }

        /// <summary>
        /// In local mode the path is loaded as is. Otherwise the file name is taken from the part
        /// after the last backslash, or else the last slash, and looked up in the song folder,
        /// where SystemConfig.SaveSongsPath overrides the DownLoadUrl setting. A stored copy plays
        /// from disk; a path containing "http" streams; anything else loads as a local path.
        /// </summary>
        public void Load(string path)
        {
            if (SystemConfig.IsLocalData)
            {
                try
                {
                    _audioEngine.Load(path);
                    SliderSeek.Value = 0;
                    TextPosition.Text = AudioEngine.GetTime(SliderSeek.Value);
                    SliderSeek.Maximum = _audioEngine.Length;
                    TextTotal.Text = AudioEngine.GetTime(SliderSeek.Maximum);
                    GridInfo.DataContext = _audioEngine.GetInfo(path);

                    if (Settings.Default.RandomColor)
                    {
                        ChangeColor(RandomColor());
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("插播本地数据信息 " + ex.ToString());
                }

            }
            else
            {//true是否从网络上播放
                try
                {
                    IsBusyLoading.IsBusy = true;
                    var saveSongsPath = SettingsInfo.ItemsAppPara.DownLoadUrl;
                    if (!string.IsNullOrWhiteSpace(SystemConfig.SaveSongsPath))
                    {
                        saveSongsPath = SystemConfig.SaveSongsPath;
                    }
                    string songName = "";
                    string extension = "";
                    if (path.Contains("\\"))
                    {
                        // The name runs from after the separator up to GetExtensionDotIndex.
                        // Math.Min keeps the extension start inside the string, so when that index
                        // is the last position or beyond, the extension is empty and the name is
                        // used without a dot.
                        songName = path.Substring(path.LastIndexOf("\\") + 1, AudioEngine.GetExtensionDotIndex(path) - path.LastIndexOf("\\") - 1);
                        extension = path.Substring(Math.Min(AudioEngine.GetExtensionDotIndex(path) + 1, path.Length));
                    }
                    else
                    {
                        songName = path.Substring(path.LastIndexOf("/") + 1, AudioEngine.GetExtensionDotIndex(path) - path.LastIndexOf("/") - 1);
                        extension = path.Substring(Math.Min(AudioEngine.GetExtensionDotIndex(path) + 1, path.Length));
                    }
                    var fileName = extension == "" ? songName : songName + "." + extension;
                    var savedPath = System.IO.Path.Combine(saveSongsPath, fileName);
                    if (File.Exists(savedPath))
                    {
                        _audioEngine.Load(savedPath);
                        LoadDataPart(path);
                        IsBusyLoading.IsBusy = false;
                    }
                    else
                    {
                        // The test trims and lowercases the path, so "HTTP" matches too; every
                        // streamed load raises both SystemConfig.NetInfo and the local
                        // checkDownLoadNum.
                        if (path.Trim().ToLower().Contains("http"))
                        {
                            SystemConfig.NetInfo++;
                            checkDownLoadNum++;
                            // From the fourth streamed load on, a background check runs before the
                            // download request is sent. The counter resets only when the check
                            // succeeds, so a failing check is retried on every later stream.
                            if (checkDownLoadNum > 3)
                            {
                                Task.Factory.StartNew(() =>
                                {

                                    var flag = InternetBase.CheckUrlIsEnable("");
                                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (flag)
                                        {
                                            Messenger.Default.Send<String>(path, "DownLoadCommand");
                                            checkDownLoadNum = 0;
                                        }

                                    }));

                                }).ContinueWith(t =>
                                {
                                    try
                                    {

                                        var exception = t.Exception;

                                    }
                                    catch (Exception) { }
                                }, TaskContinuationOptions.OnlyOnFaulted);
                            }
                            // Every "@" is removed from the address before streaming, but
                            // LoadDataPart still receives the original path for the song info.
                            _audioEngine.LoadURL(path.Replace("@", ""));//当前播放的音乐
                            LoadDataPart(path);
                            IsBusyLoading.IsBusy = false;
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                        else
                        {
                            IsBusyLoading.IsBusy = false;
                            try{                               
                               
                                _audioEngine.Load(path);     
                                SliderSeek.Value = 0;
                                TextPosition.Text = AudioEngine.GetTime(SliderSeek.Value);
                                SliderSeek.Maximum = _audioEngine.Length;
                                TextTotal.Text = AudioEngine.GetTime(SliderSeek.Maximum);
                                GridInfo.DataContext = _audioEngine.GetInfo(path);
                                if (Settings.Default.RandomColor)
                                {
                                    ChangeColor(RandomColor());
                                } 
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("插播本地数据信息 " + ex.ToString());
                            } 
                        }
                    }
                }
                catch (Exception e)
                {
                    IsBusyLoading.IsBusy = false;
                    MessageBox.Show("开始播放数据"+e.ToString());
                 
                    return;
                }finally
                {
                    IsBusyLoading.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Shares the post-load steps of Load(string): it resets the slider and time texts to the
        /// new song's length, shows its info, and picks a random colour when that setting is on.
        /// </summary>
        private void LoadDataPart(string path)
        {
            SliderSeek.Value = 0;
            TextPosition.Text = AudioEngine.GetTime(SliderSeek.Value);
            SliderSeek.Maximum = _audioEngine.Length;
            TextTotal.Text = AudioEngine.GetTime(SliderSeek.Maximum);
            GridInfo.DataContext = _audioEngine.GetInfo(path);
            if (Settings.Default.RandomColor)
            {
                ChangeColor(RandomColor());
            }
        }

        /// <summary>
        /// All work is queued on the UI thread, so background code can call this. It updates
        /// CurrentItem, records the Title in currentSongIndex, selects and scrolls to the row, then
        /// loads the item's Path. A null item does nothing.
        /// </summary>
        public void Load(PlayItem item)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (item != null)
                {
                    MediaList.CurrentItem = item;
                    SettingsInfo.ItemsAppPara.currentSongIndex = MediaList.CurrentItem.Title;
                    MusicList.SelectedItem = item;
                    MusicList.ScrollIntoView(item);
                    Load(item.Path);
                }

            }));
        }
        /// <summary>
        /// Stores the current song's Title only while the engine is playing, and an empty string
        /// otherwise.
        /// </summary>
        private void getCurrentSongIndexAndTime()
        {
            if (_audioEngine.IsPlaying)
            {
                SettingsInfo.ItemsAppPara.currentSongIndex = MediaList.CurrentItem.Title;
            }
            else
            {
                SettingsInfo.ItemsAppPara.currentSongIndex = "";
            }
        }
        /// <summary>
        /// Resets only the slider, time texts and play icon; the engine is not called.
        /// </summary>
        private void Stop()
        {
            SliderSeek.Value = 0;
            SliderSeek.Maximum = 0;
            TextPosition.Text = string.Empty;
            TextTotal.Text = string.Empty;
            ImagePlayPause.Source = new BitmapImage(new Uri("/DalveVan.UI;component/Images/play.png", UriKind.Relative));
        }

        /// <summary>
        /// Each call builds its own Random and caps every channel below 150, so colours stay dark
        /// and fully opaque; for example, channels 12, 140 and 77 give an opaque dark teal.
        /// </summary>
        public string RandomColor()
        {
            Random _random = new Random();
            return Color.FromArgb(255, (byte)_random.Next(0, 150), (byte)_random.Next(0, 150), (byte)_random.Next(0, 150)).ToString();
        }

        /// <summary>
        /// The title bar gets the darker shade from ChangeColor(Color), while the window background
        /// animates over one second to the colour as given. The string must be one that
        /// ColorConverter can parse, such as "#FF336699".
        /// </summary>
        public void ChangeColor(string color)
        {

            Color c = ChangeColor((Color)ColorConverter.ConvertFromString(color));

            this.WindowTitleBrush = new SolidColorBrush(c);

            ColorAnimation animation = new ColorAnimation();
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
            animation.To = (Color)ColorConverter.ConvertFromString(color);
            _background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }

        /// <summary>
        /// Darkens a color by 21%.
        /// </summary>
        /// <param name="color">The <see cref="Color"/> to change.</param>
        /// <returns>The changed <see cref="Color"/>.</returns>
        public Color ChangeColor(Color color)
        {
            // With x = -0.21, the first branch scales each channel by 0.79, so a channel of 100
            // becomes 79 and 255 becomes 201; alpha is kept.
            float x = -0.21f;
            float R = color.R;
            float G = color.G;
            float B = color.B;

            if (x < 0)
            {
                x = 1 + x; R *= x; G *= x; B *= x;
            }
            else
            {
                R = (255 - R) * x + R; G = (255 - G) * x + G; B = (255 - B) * x + B;
            }

            if (R < 0) { R = 0; }
            if (R > 255) { R = 255; }
            if (G < 0) { G = 0; }
            if (G > 255) { G = 255; }
            if (B < 0) { B = 0; }
            if (B > 255) { B = 255; }

            return Color.FromArgb(
                color.A,
                (byte)R,
                (byte)G,
                (byte)B);
        }

        /// <summary>
        /// Resets the clear-once flag so this folder's first files replace the old queue.
        /// StartToPlay is queued after ScanFolder has queued every add, so it runs once the whole
        /// tree has been added.
        /// </summary>
        private void AddFolder(string dir)
        {
            _isFolderListCleared = false;
            ScanFolder(dir);
            // 排在所有子文件夹的歌曲加入之后再开始播放
            Dispatcher.BeginInvoke(new Action(() => StartToPlay("")));

        }

        /// <summary>
        /// Recursive and synchronous on the calling thread; list changes are queued on the
        /// dispatcher in the order they are made, so the single Clear runs before any Add. The try
        /// block wraps each call, so an unreadable subfolder skips only its own subtree.
        /// </summary>
        private void ScanFolder(string dir)
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(dir);
                 
                    // Only the first folder that contains files clears the queue and enters local
                    // mode; if no folder has files, the old queue stays untouched.
                    if (files.Count() >0 && !_isFolderListCleared)
                    {
                        _isFolderListCleared = true;
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MediaList.Items.Clear();
                            SystemConfig.IsLocalData = true;
                        }));

                    }
                
                for (int i = 0; i < files.Length; i++)
                {
                    string file = files[i];
                    // Files for which GetLocalItem returns null are left out of the queue.
                    var playitem = AudioEngine.GetLocalItem(file);
                    if (playitem != null)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            MediaList.Items.Add(playitem);
                        }));
                    }
                }


                string[] subdir = Directory.GetDirectories(dir);
                foreach (string sub in subdir)
                {
                    ScanFolder(sub);
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// The whole replacement runs as one queued UI action: clear, enter local mode, add each
        /// recognised file, then play the first item. An empty array changes nothing.
        /// </summary>
        private void AddFiles(string[] files)
        {



            try
            {
                if (files.Count() > 0)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (MediaList.Items.Count() > 0)
                        {
                            MediaList.Items.Clear();
                        }
                        SystemConfig.IsLocalData = true;
                        for (int i = 0; i < files.Length; i++)
                        {
                            var file = files[i];
                            PlayItem playitem = AudioEngine.GetLocalItem(file);
                            if (playitem != null)
                            {
                                MediaList.Items.Add(playitem);
                            }

                        }
                        StartToPlay("");
                    }));
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("插播本地数据 " + ex.ToString());
            }

        }

        /// <summary>
        /// Marshals to the UI thread before switching the icon to pause.
        /// </summary>
        private void AudioEngine_MediaStarted(object sender, EventArgs e)
        {

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                ImagePlayPause.Source = new BitmapImage(new Uri("/DalveVan.UI;component/Images/pause.png", UriKind.Relative));

            }));

        }

        /// <summary>
        /// Marshals to the UI thread; while the user is dragging, updates are dropped so the thumb
        /// stays where the user holds it.
        /// </summary>
        private void AudioEngine_PositionChanged(double position)
        {


            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_isSeeking)
                {
                    SliderSeek.Value = position;

                }
            }));


        }

        /// <summary>
        /// First, on a background task, saves the next position as current index + 1 and, when not
        /// in local mode, reports playback for the terminal. Then, on the UI thread, it picks the
        /// next song. Exceptions from the report are mailed through EmailServer.
        /// </summary>
        private void AudioEngine_MediaEnded(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    SystemConfig.playingPos = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
                    if (!SystemConfig.IsLocalData)
                    {//不是在插播本地播放
                        ConnectionService.GetInstance().SendPlayingSongPos(Settings.Default.TerminalId, 0, 0);
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EmailServer.SendMail("AudioEngine_MediaStarted" + ex.ToString());
                    }));

                }
            }).ContinueWith(t =>
            {
                try
                {

                    var exception = t.Exception;


                }
                catch (Exception) { }
            }, TaskContinuationOptions.OnlyOnFaulted);
            this.Dispatcher.BeginInvoke(new Action(() =>
            {

               
                    // A pending plan change takes precedence over repeat, shuffle and list order;
                    // the flag is cleared and the view model is told through
                    // IsViewModelPlanChangeCommand.
                    if (IsPlanChange)
                    {
                        StartToPlay("");
                        IsPlanChange = false;
                        Messenger.Default.Send<Boolean>(IsPlanChange, "IsViewModelPlanChangeCommand");
                        
                    }
                    else
                    {
                        // Repeat and shuffle apply only in local mode; otherwise songs advance in
                        // list order.
                        if (ButtonRepeat.IsChecked == true&& SystemConfig.IsLocalData)
                        {
                            Load(MediaList.CurrentItem);
                        }
                        else
                        {
                            if (ButtonShuffle.IsChecked == true && SystemConfig.IsLocalData)
                            {
                                var r = new Random();
                                var index = r.Next(0, MediaList.Items.Count);
                                Load(MediaList.Items[index]);
                            }
                            else
                            {
                                // Example: with 5 items and the fourth current, index 4 loads the
                                // fifth; after the fifth, index equals 5 and the end-of-list
                                // branch runs.
                                var index = MediaList.Items.IndexOf(MediaList.CurrentItem) + 1;
                                if (index < MediaList.Items.Count)
                                {

                                    Load(MediaList.Items[index]);
                                }
                                else if (index == MediaList.Items.Count)
                                {
                                    //////////////////////////////////////从播放列表上播放完毕后，开始换歌曲
                                    SystemConfig.IsLocalData = false;
                                    // With a terminal id, the view model is asked to check the
                                    // current plan instead of replaying the list. Without one,
                                    // playback wraps to the first item, or the display is reset
                                    // when the queue is empty.
                                    if (Settings.Default.TerminalId != "")
                                    {
                                        try
                                        {
                                            Messenger.Default.Send<Boolean>(true, "CheckPlanNowCommand");
                                        }
                                        catch (Exception)
                                        {
                                            if (MediaList.Items.Count > 0)
                                            {
                                                Load(MediaList.Items[0]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (MediaList.Items.Count > 0)
                                        {
                                            Load(MediaList.Items[0]);
                                        }
                                        else
                                        {
                                            Stop();
                                        }

                                    }
                                }
                                else
                                {
                                    if (MediaList.Items.Count > 0)//从播放列表第一首歌开始播放
                                    {
                                        Load(MediaList.Items[0]);
                                    }
                                    else
                                    {
                                        Stop();
                                    }

                                }
                            }
                        }

                   }

            }));
        }

        /// <summary>
        /// Both branches open the login dialog owned by this window, passing the current login
        /// state, and block until it closes.
        /// </summary>
        private void resetDataLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (IsLogin)
                {
                    Window w = new Views.LoginView(IsLogin);
                    w.Owner = this;
                    w.ShowDialog();
                }
                else
                {
                    Window w = new Views.LoginView(false);
                    w.Owner = this;
                    w.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
        /// <summary>
        /// Turning off SystemConfig.IsSave first makes MetroWindow_Closing skip its exit
        /// confirmation. The queue and the local data folder are then cleared before
        /// WindowHelper.ReturnApplication is called.
        /// </summary>
        private void ReLogin()
        {
            SystemConfig.IsSave = false;
            try
            {
                MediaList.Items.Clear();
                CommonTools.DeleteFilesAndFolders(CommonTools._dataFolder);

                WindowHelper.ReturnApplication(true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the same folder choice as Load(string): SystemConfig.SaveSongsPath when set,
        /// otherwise the DownLoadUrl setting.
        /// </summary>
        private void musicPathUrl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                   var saveSongsPath = SettingsInfo.ItemsAppPara.DownLoadUrl;
                if (!string.IsNullOrWhiteSpace(SystemConfig.SaveSongsPath))
                {
                    saveSongsPath = SystemConfig.SaveSongsPath;
                }
                if (System.IO.Directory.Exists(saveSongsPath))
                {
                        System.Diagnostics.Process.Start(saveSongsPath);
                }
                else
                {
                    MessageBox.Show("目录不存在");
                }
                
                
            }catch{}
        }


        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            UrlHelper.OpenLink("http://www.storemusic.example/");
        }

        /// <summary>
        /// Asks for confirmation only while SystemConfig.IsSave is true; answering No cancels the
        /// close.
        /// </summary>
        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (SystemConfig.IsSave)
            {
                if (System.Windows.MessageBox.Show("确定要退出店音管家?", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }

        }


        /// <summary>
        /// After a failed automatic upgrade, it looks in the temp folder for the installer named in
        /// the last update info and, if found, shows it in Explorer and returns. Otherwise it
        /// starts the updater without forcing an upgrade.
        /// </summary>
        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (IsHandUpdate)
            {


                var fileName = UniqueKeyCode.GetLastUpdateInfo("updateSoftwareFileName");
                string updateSoftwarePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
                if (File.Exists(updateSoftwarePath))
                {
                    OpenFolderAndSelectFile(updateSoftwarePath);
                    return;
                }
            }
            updateHandle(false);
        }


        private void OpenFolderAndSelectFile(string fileFullName)
        {
            try
            {
                // "/e,/select," makes Explorer open the containing folder with this file
                // highlighted.
                System.Diagnostics.Process.Start("Explorer.exe", "/e,/select," + fileFullName);
            }
            catch (Exception)
            {
            }
        }

        #region
        /// <summary>
        /// 打开新版本
        /// </summary>
        /// 
        private void updateHandle(bool flag)
        {
            // Temp-folder cleanup runs in the background. With no recorded update file name, every
            // temp file whose path contains "DalveVan" is deleted; a file matching the recorded
            // name is never deleted. Failures are mailed from the UI thread.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string[] files = Directory.GetFiles(Path.GetTempPath());
                    String updateSoftwareFileName = UniqueKeyCode.GetLastUpdateInfo("updateSoftwareFileName");
                    if (files.Length > 0)
                    {
                        foreach (var item in files)
                        {
                            bool isLeftover = item.Contains("DalveVan");
                            if (!string.IsNullOrEmpty(updateSoftwareFileName))
                            {
                                isLeftover = item.Contains(updateSoftwareFileName);
                                if (isLeftover)
                                {
                                    isLeftover = false;
                                }
                            }
                            if (isLeftover)
                            {
                                File.Delete(item);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EmailServer.SendMail("删除残留文件"+ex.ToString());
                    }));
                }
            }).ContinueWith(t =>
            {
                try
                {

                    var exception = t.Exception;


                }
                catch (Exception e) { }
            }, TaskContinuationOptions.OnlyOnFaulted);
            try
            {
                // A new updater object replaces SystemConfig._sparkle on every call before its
                // loop starts.
                SystemConfig._sparkle = new Sparkle("http://updates.storemusic.example/apk/versioninfo.xml");
                SystemConfig._sparkle.StartLoop(true, true);
                // For a mandatory upgrade, playback is paused through StopCommand, the three
                // buttons are disabled and the window is hidden.
                if (flag)
                {
                    Messenger.Default.Send<String>("", "StopCommand"); 
                    this.btn_StartPlay.IsEnabled = false;
                    this.btnCheckUpdate.IsEnabled = false;
                    this.btn_openOtherMusic.IsEnabled = false;

                    HideMinimized();
                }
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    EmailServer.SendMail("升级启动" + ex.ToString());
                }));
            }
        }
        #endregion
    }
 
}
