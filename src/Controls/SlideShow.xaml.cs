/*
 * Cycles through image URIs taken from an enumerator, crossfading each one. The timer tick moves
 * the enumerator on, going back to the start at the end, and starts the fade-out. When the
 * fade-out ends, the current URI is loaded as a BitmapImage. Once the image is ready it is shown,
 * images taller than the control get a margin pan, and the fade-in starts. Setting Images shows
 * the first image at once and starts the timer; setting it to null clears the picture and stops
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DalveVan.UI.Controls
{
    public partial class SlideShow : UserControl
    {
        /// <summary>
        /// Ten seconds per slide; the same span sets how long the pan animation lasts.
        /// </summary>
        private TimeSpan _duration = TimeSpan.FromSeconds(10);

        private DispatcherTimer _timer;
        private Storyboard _fadeIn;
        private Storyboard _fadeOut;

        private IEnumerator<string> _images;

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                // _timer exists from the constructor on, so this setter is usable as soon as the
                // control is built.
                _timer.Interval = _duration;
            }
        }

        public IEnumerator<string> Images
        {
            get { return _images; }
            set
            {
                _images = value;

                // For null, the fade-out completion finds no enumerator and loads nothing, so only
                // the cleared Source remains.
                _fadeOut.Begin();

                if (_images == null)
                {
                    ImageSlide.Source = null;
                    _timer.Stop();
                }
                else
                {
                    // Calling the tick handler directly moves to the first item and shows it
                    // without waiting a full interval.
                    this.TimerSlideShow_Tick(null, EventArgs.Empty);
                    _timer.Start();
                }
            }
        }

        public SlideShow()
        {
            InitializeComponent();

            _fadeIn = FindResource("FadeIn") as Storyboard;
            _fadeOut = FindResource("FadeOut") as Storyboard;
            _fadeOut.Completed += _fadeOut_Completed;

            _timer = new DispatcherTimer();
            _timer.Interval = _duration;
            _timer.Tick += TimerSlideShow_Tick;
            // 卸载时停止计时器，重新加载时继续
            Unloaded += (s, e) => _timer.Stop();
            // Restarting only when Images is set keeps a reloaded empty control from ticking on a
            // null enumerator.
            Loaded += (s, e) => { if (_images != null) _timer.Start(); };
        }

        void _fadeOut_Completed(object sender, EventArgs e)
        {
            // Returns when there is no enumerator or no current URI, so an empty or cleared show
            // loads nothing.
            if (_images == null || _images.Current == null) return;

            string uri = _images.Current;
            if (uri == null) return;

            BitmapImage bi = new BitmapImage();
            bi.DownloadCompleted += bi_DownloadCompleted;
            bi.BeginInit();
            // The Uri(string) constructor needs an absolute URI; a relative string throws here.
            bi.UriSource = new Uri(uri);
            bi.EndInit();
            // 本地文件不经下载，EndInit 时已加载完，不会触发 DownloadCompleted
            if (!bi.IsDownloading) bi_DownloadCompleted(bi, EventArgs.Empty);
        }

        private void TimerSlideShow_Tick(object sender, EventArgs e)
        {
            // At the end, Reset and MoveNext start again at the first item; enumerators from
            // yield-return methods throw on Reset, and for an empty sequence the second MoveNext
            // also returns false.
            if (!_images.MoveNext())
            {
                _images.Reset();
                _images.MoveNext();
            }
            _fadeOut.Begin();
        }

        private void bi_DownloadCompleted(object sender, EventArgs e)
        {
            BitmapImage bi = sender as BitmapImage;
            // Removing the handler keeps each image from holding the control after it has loaded.
            bi.DownloadCompleted -= bi_DownloadCompleted;

            if (bi != null)
            {
                ImageSlide.Source = bi;

                // Control height minus the image height scaled to the control width: a 400x300
                // control with an 800x800 image gives 300 - 400 = -100, so the bottom margin
                // animates from 0 to -100 over Duration.
                double difference = this.ActualHeight - bi.Height * this.ActualWidth / bi.Width;
                if (difference < 0)
                {
                    ThicknessAnimation ta = new ThicknessAnimation();
                    ta.DecelerationRatio = 0.8;
                    ta.From = new Thickness(0);
                    ta.To = new Thickness(0, 0, 0, difference);
                    ta.Duration = new Duration(_duration);

                    ImageSlide.BeginAnimation(FrameworkElement.MarginProperty, ta);
                }
                else
                {
                    // 清除上一张图片保持的边距动画
                    ImageSlide.BeginAnimation(FrameworkElement.MarginProperty, null);
                }

                // The fade-in starts only after the image and its margin are set, so the new
                // picture appears in its final layout.
                _fadeIn.Begin();
            }
        }

        /// <summary>
        /// Moves on like the timer tick, but is driven by an animation clock ending; it removes
        /// itself first so each clock moves on only once.
        /// </summary>
        private void da_Completed(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= da_Completed;

            if (!_images.MoveNext())
            {
                _images.Reset();
                _images.MoveNext();
            }

            _fadeOut.Begin();
        }
    }
}
