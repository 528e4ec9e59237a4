/*
 * Hosts a web browser page and the view model that drives it. WebPageModel exposes navigation
 * state and commands for binding. Initiate must be called with the browser before any command
 * runs, since each command acts on the stored browser. While browsing, the model tracks back and
 * forward availability and a busy flag from browser events. When the HijackWebbrowser setting is
 * on and a locale has been chosen, it cancels navigation to an app page and opens that app in a
 * window instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using EzMarket.Tools;

namespace EzMarket
{
    public partial class WebPage : UserControl
    {
        public WebPage()
        {
            InitializeComponent();
        }
    }

    public class WebPageModel : INotifyPropertyChanged
    {
        private bool _canGoBack;
        private bool _canGoForward;
        private bool _isNavigating;
        private ICommand _loadHomePageCmd;
        private ICommand _navigateBackCmd;
        private ICommand _navigateForwardCmd;
        private ICommand _gotoPageCmd;
        private ICommand _changeLocaleCmd;
        

        /// <summary>
        /// Null until Initiate runs, and only the first browser passed is kept.
        /// </summary>
        private WebBrowser webBrowser { get; set; }
        /// <summary>
        /// Set only by ChangeLocaleCmd. While it is empty, no navigation is intercepted.
        /// </summary>
        private string locale { get; set; }

        public WebPageModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public bool CanGoBack
        {
            get
            {
                return _canGoBack;
            }
            set
            {
                // The change event fires only when the value actually changes. CanGoForward and
                // IsNavigating use the same pattern.
                if (this._canGoBack != value)
                {
                    this._canGoBack = value;
                    NotifyPropertyChanged("CanGoBack");
                }
            }
        }

        public bool CanGoForward
        {
            get
            {
                return _canGoForward;
            }
            set
            {
                if (this._canGoForward != value)
                {
                    this._canGoForward = value;
                    NotifyPropertyChanged("CanGoForward");
                }
            }
        }

        public bool IsNavigating
        {
            get
            {
                return _isNavigating;
            }
            set
            {
                if (this._isNavigating != value)
                {
                    this._isNavigating = value;
                    NotifyPropertyChanged("IsNavigating");
                }
            }
        }

        public ICommand LoadHomePageCmd
        {
            get
            {
                // Each command is created on first read and reused afterwards.
                if(_loadHomePageCmd == null)
                    _loadHomePageCmd = new DelegateCommand<object>((t) => webBrowser.Navigate(new Uri("http://homepage.example")));
                return _loadHomePageCmd;
            }

            private set
            {
                if (this._loadHomePageCmd != value)
                {
                    this._loadHomePageCmd = value;      
                }
            }
        }

        public ICommand NavigateBackCmd
        {
            get
            {
                if (_navigateBackCmd == null)
                    _navigateBackCmd = new DelegateCommand<object>((t) =>
                    {
                        // Back and forward do nothing when the browser has no history in that
                        // direction.
                        if(webBrowser.CanGoBack)
                            webBrowser.GoBack();
                    });
                return _navigateBackCmd;
            }

            private set
            {
                if (this._navigateBackCmd != value)
                {
                    this._navigateBackCmd = value;
                }
            }
        }

        public ICommand NavigateForwardCmd
        {
            get
            {
                if (_navigateForwardCmd == null)
                    _navigateForwardCmd = new DelegateCommand<object>((t) =>
                    {
                        if (webBrowser.CanGoForward)
                            webBrowser.GoForward();
                    });
                return _navigateForwardCmd;
            }

            private set
            {
                if (this._navigateForwardCmd != value)
                {
                    this._navigateForwardCmd = value;
                }
            }
        }

        public ICommand GotoPageCmd
        {
            get
            {
                if (_gotoPageCmd == null)
                    _gotoPageCmd = new DelegateCommand<Expression.Blend.SampleData.Pages.Item>((t) =>
                    {
                        string targetUrl = t.Uri;
                        if (string.IsNullOrEmpty(t.Uri))
                            targetUrl = string.Format("http://www.windowsphone.com/{0}/marketplace", t.Locale);
                        if (targetUrl.StartsWith("http", true, null))
                            webBrowser.Navigate(new Uri(targetUrl));
                    });
                return _gotoPageCmd;
            }

            private set
            {
                if (this._gotoPageCmd != value)
                {
                    this._gotoPageCmd = value;
                    NotifyPropertyChanged("GotoPageCmd");
                }
            }
        }

        public ICommand ChangeLocaleCmd
        {
            get
            {
                if (_changeLocaleCmd == null)
                    _changeLocaleCmd = new DelegateCommand<Expression.Blend.SampleData.Pages.Item>((t) =>
                    {
                        // Stores the locale in this model for interception and in the shared
                        // WP7Tools settings, which App's protocol branch uses to build item links.
                        locale = t.Locale;
                        WP7Tools.Properties.Settings.Default.Locale = locale;
                    });
                return _changeLocaleCmd;
            }
            set
            {
                if (this._changeLocaleCmd != value)
                {
                    this._changeLocaleCmd = value;
                    NotifyPropertyChanged("ChangeLocaleCmd");
                }
            }
        }

        public void Initiate(WebBrowser browser)
        {
            // A second call keeps the first browser, so the event handlers are attached only once.
            if (this.webBrowser != null) return;
            webBrowser = browser;
            // Navigated refreshes the back and forward flags and clears the busy flag after each
            // completed navigation.
            webBrowser.Navigated += (s, e) =>
                {
                    this.CanGoBack = webBrowser.CanGoBack;
                    this.CanGoForward = webBrowser.CanGoForward;
                    this.IsNavigating = false;
                };
            webBrowser.Navigating += (s, e) =>
                {
                    // The busy flag is set before the interception check and cleared again when a
                    // navigation is cancelled below, since Navigated does not follow a cancel.
                    this.IsNavigating = true;
                    if (Properties.Settings.Default.HijackWebbrowser)
                    {
                        if (string.IsNullOrEmpty(locale)) return;
                        string path = e.Uri.Host + e.Uri.LocalPath;
                        // A path longer than 68 characters is cut to the prefix and the guid,
                        // then checked like a shorter one.
                        if (path.Length > 68)
                        {
                            path = path.Remove(68);
                        }
                        if (path.StartsWith(string.Format("www.windowsphone.com/{0}/apps/", locale), true, null))
                        {
                            // The window opens and the navigation is cancelled only when the
                            // extracted text is a valid guid; otherwise the page loads normally.
                            string guid = XapTools.GetGuidFromZuneUrl(path, locale);
                            if (XapTools.IsStringGuid(guid))
                            {
                                VirtualXapWindow.Show(XapTools.GetXapFromGuid(guid));
                                e.Cancel = true;
                                this.IsNavigating = false;
                            }
                        }
                    }
                };
            // The home page loads as soon as the handlers are attached.
            webBrowser.Navigate(new Uri("http://homepage.example"));
        }
    }
}
