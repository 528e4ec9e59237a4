namespace EzMarket.WP7Tools.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// One item of the catalog: {0} is the app guid, {1} the locale.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://catalog.zune.net/v3.2/{1}/apps/{0}?version=latest&clientType=WinMobile%207.1&store=Zest")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ItemURL {
            get {
                return ((string)(this["ItemURL"]));
            }
            set {
                this["ItemURL"] = value;
            }
        }
        
        /// <summary>
        /// A search: {0} is the locale, {1} the escaped key word, {2} the stores.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://catalog.zune.net/v3.2/{0}/apps?q={1}&clientType=WinMobile%207.1&store={2}")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string SearchURL {
            get {
                return ((string)(this["SearchURL"]));
            }
            set {
                this["SearchURL"] = value;
            }
        }
        
        /// <summary>
        /// An icon or screenshot: {0} is the locale, {1} the image id, {2} the width, {3} the height.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://catalog.zune.net/v3.2/{0}/image/{1}?width={2}&height={3}")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ImageURL {
            get {
                return ((string)(this["ImageURL"]));
            }
            set {
                this["ImageURL"] = value;
            }
        }
        
        /// <summary>
        /// The reviews of an app: {0} is the app guid, {1} the locale.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://catalog.zune.net/v3.2/{1}/apps/{0}/reviews/")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ReviewURL {
            get {
                return ((string)(this["ReviewURL"]));
            }
            set {
                this["ReviewURL"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("zh-CN")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Locale {
            get {
                return ((string)(this["Locale"]));
            }
            set {
                this["Locale"] = value;
            }
        }
        
        /// <summary>
        /// One store, or several joined as "a&amp;store=b&amp;store=c".
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Zest")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Store {
            get {
                return ((string)(this["Store"]));
            }
            set {
                this["Store"] = value;
            }
        }
    }
}
