/*
 * Supplies the tray icon's commands to show, hide and exit the application. They are built on
 * DelegateCommand, a small ICommand that runs a parameterless action. Each property read builds a
 * new command that captures whatever Application.Current.MainWindow is at that moment. If that
 * window isn't a MainWindow, the show and hide commands stay disabled.
 */
using DalveVan.UI.Views;
using System;
using System.Windows;
using System.Windows.Input;

namespace DalveVan.UI.ViewsModel
{
    public class NotifyIconViewModel
    {
        public ICommand ShowWindowCommand
        {
            get
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                return new DelegateCommand
                {
                    CanExecuteFunc = () =>
                    {
                        // Show is enabled only while the window is minimized. An exception while
                        // reading the window state disables it.
                        try
                        {
                            //限制小窗口时才能执行最大化操作
                            return mainWindow != null && mainWindow.WindowState == WindowState.Minimized;
                        }
                        catch
                        {
                            return false;
                        }
                    },
                  
                    CommandAction = () =>
                    {
                        if (mainWindow != null)
                        {
                            mainWindow.ShowFront();
                        }
                    }
                };
            }
        }

        public ICommand HideWindowCommand
        {
            get
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                return new DelegateCommand
                {
                    CommandAction = () =>
                    {
                        if (mainWindow != null)
                        {
                            mainWindow.HideMinimized();
                        }
                    },CanExecuteFunc=()=> {
                        try
                        {
                            // Hide is enabled only in the Normal state, so a maximized window
                            // can't be hidden from the tray.
                            return mainWindow != null && mainWindow.WindowState ==WindowState.Normal;
                        }
                        catch
                        {
                            return false;
                        }
                    }
                };
            }
        }

        public ICommand ExitApplicationCommand
        {
            get
            {
                // There is no CanExecuteFunc, so exit is available at every query.
                return new DelegateCommand { CommandAction = () => Application.Current.Shutdown() };
            }
        }
    }
    /// <summary>
    /// 命令 传递方法
    /// </summary>
   public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }

        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter)
        {
            // CommandAction must be set before the command runs.
            CommandAction();
        }

        public bool CanExecute(object parameter)
        {
            // A missing CanExecuteFunc means the command can always run.
            return CanExecuteFunc == null ? true : CanExecuteFunc();
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Forwarding to CommandManager.RequerySuggested lets WPF check CanExecute again on
                // input and focus changes. This is how the show and hide states refresh after the
                // window is minimized or restored.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }

}
