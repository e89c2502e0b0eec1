/*
 * SetProperty stores a value and raises PropertyChanged only when the value differs. OnNavigate
 * forwards to Navigate once a page has set it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Acr.UserDialogs;
using Xamarin.Forms;

namespace Welritec.SCMS.Apps.ViewModel {
    /// <summary>
    /// Base of the view models: property change notification, the dialogs, and Navigate, which the
    /// page sets to carry out the view model's navigation.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        public IUserDialogs Dialogs { get; }
        public INavigation Navigation { get; }
        public Action<object> Navigate { get; set; }

        private bool _isBusy;
        public bool IsBusy {
            get {
                return this._isBusy;
            }
            set {
                this.SetProperty(ref this._isBusy, value);
            }
        }

        public ViewModelBase(IUserDialogs dialogs, INavigation navigation) {
            this.Dialogs = dialogs;
            this.Navigation = navigation;
        }

        protected void OnNavigate(object args) {
            // Does nothing while Navigate is null, for example before the page assigns it.
            this.Navigate?.Invoke(args);
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            // An equal value returns false and raises nothing, so setting IsBusy to true twice
            // notifies once.
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            // propertyName comes from CallerMemberName, so a call from a setter names that
            // property.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
