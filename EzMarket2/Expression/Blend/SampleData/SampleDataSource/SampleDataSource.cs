/*
 * Holds sample data as a root object with two observable collections: Strores, whose items carry
 * Value and Name, and Locales, whose items carry Value only. Each item's property setter raises
 * PropertyChanged only when the new string differs from the old one. The constructor fills the
 * object by loading a XAML resource from the application package into this instance, and any
 * failure there leaves both collections empty.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace Expression.Blend.SampleData.SampleDataSource
{
    public class SampleDataSource : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is checked for null because the event has no subscribers until a binding
            // or caller attaches one.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
        /// <summary>
        /// Created with the object and exposed without a setter, so bindings always see the same
        /// non-null collection and its contents can only arrive by adding items.
        /// </summary>
        private Strores _Strores = new Strores();
        public Strores Strores
        {
            get
            {
                return this._Strores;
            }
        }
        private Locales _Locales = new Locales();
        public Locales Locales
        {
            get
            {
                return this._Locales;
            }
        }

        public SampleDataSource()
        {
            try
            {
                Uri resourceUri = new Uri("/EzMarket2;component/SampleData/SampleDataSource/SampleDataSource.xaml", UriKind.Relative);
                // Loading is tried only when the resource stream exists, and the catch below
                // swallows any other failure, so construction never throws from this step.
                if (Application.GetResourceStream(resourceUri) != null)
                {
                    Application.LoadComponent(this, resourceUri);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    public class Strores : ObservableCollection<StroresItem>
    {
    }

    public class StroresItem : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Starts empty rather than null, so the property returns a non-null string until a caller
        /// assigns null.
        /// </summary>
        private string _Value = string.Empty;
        public string Value
        {
            get { return this._Value; }
            set
            {
                // Strings are compared by value, so assigning an equal string raises no
                // notification.
                if (this._Value != value)
                {
                    this._Value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }
        
        private string _Name = string.Empty;
        public string Name
        {
            get { return this._Name; }
            set
            {
                if (this._Name != value)
                {
                    this._Name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }
    }

    public class Locales : ObservableCollection<LocalesItem>
    {
    }

    public class LocalesItem : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private string _Value = string.Empty;
        public string Value
        {
            get { return this._Value; }
            set
            {
                if (this._Value != value)
                {
                    this._Value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }

    }
}
