using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace FenvoVex.Common.Validation
{
    /// <summary>
    /// Base of the bindable models: property change notification, plus validation of the
    /// properties' data annotation attributes through <see cref="Validator"/>.
    /// </summary>
    public abstract class ValidatableBase : INotifyPropertyChanged, IValidatableBase
    {
        private Validator _errors;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add => Errors.ErrorsChanged += value;
            remove => Errors.ErrorsChanged -= value;
        }

        [JsonIgnore]
        public Validator Errors => _errors ??= new Validator(this);

        [JsonIgnore]
        public bool IsValidationEnabled
        {
            get => Errors.IsValidationEnabled;
            set => Errors.IsValidationEnabled = value;
        }

        public bool ValidateProperty(string propertyName) => Errors.ValidateProperty(propertyName);

        public bool ValidateProperties() => Errors.ValidateProperties();

        public ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors() => Errors.GetAllErrors();

        public void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors) => Errors.SetAllErrors(entityErrors);

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
