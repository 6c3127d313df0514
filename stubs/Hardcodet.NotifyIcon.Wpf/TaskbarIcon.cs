// Stand-in for Hardcodet.NotifyIcon.Wpf (not served here): the tray icon that App sets up, written from
// that caller over System.Windows.Forms.NotifyIcon. It shows ToolTipText, opens its ContextMenu on a right
// click (with the icon's DataContext, so the menu's bindings reach it) and runs DoubleClickCommand on a
// double click.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Forms = System.Windows.Forms;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private readonly Forms.NotifyIcon _notifyIcon;

        public TaskbarIcon()
        {
            _notifyIcon = new Forms.NotifyIcon();
            _notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            _notifyIcon.MouseUp += NotifyIcon_MouseUp;
            _notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;
            _notifyIcon.Visible = true;
        }

        public string ToolTipText
        {
            get { return _notifyIcon.Text; }
            set { _notifyIcon.Text = value; }
        }

        public ICommand DoubleClickCommand { get; set; }

        private void NotifyIcon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
                return;
            ContextMenu.DataContext = DataContext;
            ContextMenu.Placement = PlacementMode.MousePoint;
            ContextMenu.IsOpen = true;
        }

        private void NotifyIcon_MouseDoubleClick(object sender, Forms.MouseEventArgs e)
        {
            if (DoubleClickCommand != null && DoubleClickCommand.CanExecute(null))
                DoubleClickCommand.Execute(null);
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
