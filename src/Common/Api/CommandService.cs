/*
 * Turns a call on the service contract into a UI-thread broadcast: the flag is sent through the
 * default MVVM Light messenger under the token "ShowFrontCommand".
 */
using System.ServiceModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace DalveVan.UI.Common.Api
{
    public class CommandService : ICommandService
    {
        public void ShowMainWindowCommand(string flag)
        {
            // BeginInvoke only queues the send, so the service call returns before any recipient
            // handles it.
            Application.Current.Dispatcher.BeginInvoke(new Action(
                                                           () =>
                                                               {
                                                                   Messenger.Default.Send(flag, "ShowFrontCommand");
                                                               }), null);
        }
    }
}
