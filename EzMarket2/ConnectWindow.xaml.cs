/*
 * Shows the current device's connection state in a draggable window, driven by PropertyChanged
 * events from App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager. ConnectionStatus
 * picks an error, system-info or connect visual state on LayoutRoot, and StatusMessage picks a
 * hint image. Initiate subscribes, then applies the current status and message once so the window
 * opens in the right state, and OnClosed unsubscribes. Every visual-state and image change is
 * queued through the Dispatcher. Buttons toggle between NormalView and DetailView or close the
 * window.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using EzMarket.WP7Tools;
using System.Windows.Threading;
using Microsoft.SmartDevice.Connectivity;


namespace EzMarket
{
    public partial class ConnectWindow : Window
    {
        /// <summary>
        /// Top that would center the window vertically on the primary screen, set in Initiate; for
        /// example, a screen height of 1080 and a Height of 400 give 340.
        /// </summary>
        private double defaultTop = 0;
        private bool _isInNormalView = true;
        /// <summary>
        /// The setter acts only on a real change, so assigning the current value queues no
        /// transition; each change queues a switch to NormalView or DetailView.
        /// </summary>
        private bool IsInNormalView
        {
            get { return _isInNormalView; }
            set
            {
                if (value != _isInNormalView)
                {
                    _isInNormalView = value;
                    if (value)
                    {
                        Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            VisualStateManager.GoToElementState(LayoutRoot, "NormalView", true);

                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke((ThreadStart)(() =>
                        {
                            VisualStateManager.GoToElementState(LayoutRoot, "DetailView", true);
                        }));
                    }
                }
            }

        }
        public ConnectWindow()
        {
            InitializeComponent();
            // In the designer the constructor stops after loading the XAML, so App's device data
            // is not touched there.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            Initiate();
        }

        private void Initiate()
        {
            defaultTop = (System.Windows.SystemParameters.PrimaryScreenHeight - this.Height) / 2;
            // Subscribing before reading the current values means a change made between the two
            // steps still raises the handler rather than being missed.
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.PropertyChanged += ConnectionManager_PropertyChanged;
            SwitchConnectionStatus(App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.ConnectionStatus);
            ChangPicAccordingToStatusMessage();

        }

        private void SwitchConnectionStatus(EzMarket.WP7Tools.DeviceTools.ConnectionStatuses status)
        {
            // Checks run in priority order: error first, then connected, then connecting. A status
            // with none of these flags leaves the view unchanged.
            if (status.IsError)
            {
                ShowMoreInfoView("ShowErrorInfo", true);
            }
            else
                if (status.IsConnected)
                {
                    ShowMoreInfoView("ShowSystemInfo", true);
                }
                else if (status.IsConnecting)
                {
                    ShowMoreInfoView("ShowConnectInfo", true);
                }
        }

        private void ChangPicAccordingToStatusMessage()
        {
            // The message is read when the queued work runs, not when the event fired, so several
            // quick changes all show the latest message.
            this.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                try
                {
                    string Message = App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.StatusMessage;
                    // Two listed messages and any unlisted text show ConnectToPC; each of the
                    // other two messages has its own image.
                    switch (Message)
                    {
                        case "请确认手机与电脑正确连接！":
                            this.image_Error.Source = new BitmapImage(new Uri("/Images/ConnectToPC.png", UriKind.Relative));
                            break;
                        case "连接失败":
                            this.image_Error.Source = new BitmapImage(new Uri("/Images/ConnectToPC.png", UriKind.Relative));
                            break;
                        case "请打开手机的锁屏":
                            this.image_Error.Source = new BitmapImage(new Uri("/Images/UnlockPhoneScreen.png", UriKind.Relative));
                            break;
                        case "该手机没有越狱，无法进行连接":
                            this.image_Error.Source = new BitmapImage(new Uri("/Images/BreakUrWP.png", UriKind.Relative));
                            break;
                        default:
                            this.image_Error.Source = new BitmapImage(new Uri("/Images/ConnectToPC.png", UriKind.Relative));
                            break;
                    }

                }
                catch (Exception E)
                {
                    throw E;
                }
            }));
        }

        private void ConnectionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two property names are handled; other property changes are ignored.
            if (e.PropertyName == "ConnectionStatus")
            {
                SwitchConnectionStatus(App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.ConnectionStatus);
            }
            if (e.PropertyName == "StatusMessage")
            {
                ChangPicAccordingToStatusMessage();
            }
        }

        private void ShowMoreInfoView(string stateName, bool useTransition)
        {
            // Inside this queued work, setting IsInNormalView to false queues a further DetailView
            // switch, which therefore runs after stateName has been applied.
            this.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                IsInNormalView = false;
                VisualStateManager.GoToElementState(LayoutRoot, stateName, useTransition);
            }));

        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Without this, the manager would still hold the handler and keep updating a closed
            // window.
            App.DeviceViewModelDataContext.CurrentEzDevice.ConnectionManager.PropertyChanged -= ConnectionManager_PropertyChanged;
            base.OnClosed(e);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the view, and the IsInNormalView setter queues the matching visual
            // state.
            IsInNormalView = !IsInNormalView;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LayoutRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The window moves in steps of 2 and the loop checks only before each step, so it can
        /// overshoot and come back. For example, going from 100 toward 105 passes 102, 104 and 106,
        /// then steps down to 104.
        /// </summary>
        private void WindowPostionAnimate(double top)
        {
            Task.Factory.StartNew(() =>
                {
                    Dispatcher.BeginInvoke((ThreadStart)(() =>
                    {
                        if (this.Top < top)
                        {
                            while (this.Top < top)
                            {
                                this.Top += 2;
                                // 15000 ticks is 1.5 ms between steps.
                                System.Threading.Thread.Sleep(TimeSpan.FromTicks(15000));
                            }
                        }
                        if (this.Top > top)
                        {
                            while (this.Top > top)
                            {
                                this.Top -= 2;
                                System.Threading.Thread.Sleep(TimeSpan.FromTicks(15000));
                            }
                        }
                    }));
                });
        }

        protected override void OnActivated(EventArgs e)
        {
            // Activated and Deactivated states mirror window focus on LayoutRoot.
            VisualStateManager.GoToElementState(LayoutRoot, "Activated", true);
            base.OnActivated(e);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            VisualStateManager.GoToElementState(LayoutRoot, "Deactivated", true);
            base.OnDeactivated(e);
        }
    }
}
