/*
 * Base for the view models: holds the busy flag and the error and success texts. Each setter
 * raises PropertyChanged for its own property and for the computed one that depends on it.
 * SetProperty stores a value and notifies only when the value differs, returning whether it did.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SaccoMobileApp.ViewModels
{
    /// <summary>
    /// Shared state of every view model: busy flag, error and success messages, and change
    /// notification.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _errorMessage = string.Empty;
        private string _successMessage = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public bool IsBusy
        {
            get => _isBusy;
            // IsNotBusy has no field of its own, so it is announced here only when IsBusy really
            // changes.
            set { if (SetProperty(ref _isBusy, value)) OnPropertyChanged(nameof(IsNotBusy)); }
        }

        public bool IsNotBusy => !IsBusy;

        public string ErrorMessage
        {
            get => _errorMessage;
            set { if (SetProperty(ref _errorMessage, value)) OnPropertyChanged(nameof(HasError)); }
        }

        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string SuccessMessage
        {
            get => _successMessage;
            set { if (SetProperty(ref _successMessage, value)) OnPropertyChanged(nameof(HasSuccess)); }
        }

        public bool HasSuccess => !string.IsNullOrWhiteSpace(SuccessMessage);

        public virtual void SetBusy(bool busy) => IsBusy = busy;

        protected void SetError(string message) => ErrorMessage = message;

        protected void SetSuccess(string message) => SuccessMessage = message;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Equal values store nothing and raise no event; strings compare by value, and most
            // classes by reference.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The compiler fills propertyName with the name of the calling property.
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
