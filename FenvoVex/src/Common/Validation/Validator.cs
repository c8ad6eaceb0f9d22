using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace FenvoVex.Common.Validation
{
    /// <summary>
    /// Keeps the validation errors of one entity by property name, checked against the data
    /// annotation attributes of its properties. The indexer is bound to in XAML
    /// (Errors[PropertyName]), so a change raises PropertyChanged for "Item[]".
    /// </summary>
    public class Validator : INotifyPropertyChanged
    {
        public static readonly ReadOnlyCollection<string> EmptyErrorsCollection = new ReadOnlyCollection<string>(new List<string>());

        private readonly object _entity;
        private readonly Dictionary<string, ReadOnlyCollection<string>> _errors = new Dictionary<string, ReadOnlyCollection<string>>();

        public Validator(object entity)
        {
            _entity = entity;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool IsValidationEnabled { get; set; } = true;

        public ReadOnlyCollection<string> this[string propertyName] =>
            _errors.TryGetValue(propertyName, out var errors) ? errors : EmptyErrorsCollection;

        public bool ValidateProperty(string propertyName)
        {
            if (!IsValidationEnabled)
                return true;

            var property = _entity.GetType().GetRuntimeProperty(propertyName)
                ?? throw new ArgumentException($"{propertyName} is not a property of {_entity.GetType().Name}", nameof(propertyName));

            var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
            var context = new System.ComponentModel.DataAnnotations.ValidationContext(_entity) { MemberName = propertyName };
            bool isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateProperty(property.GetValue(_entity), context, results);

            SetErrors(propertyName, results.Select(r => r.ErrorMessage).ToList());
            return isValid;
        }

        public bool ValidateProperties()
        {
            bool isValid = true;
            foreach (var property in _entity.GetType().GetRuntimeProperties()
                .Where(p => p.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.ValidationAttribute), true).Any()))
            {
                isValid &= ValidateProperty(property.Name);
            }

            return isValid;
        }

        public ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors() =>
            new ReadOnlyDictionary<string, ReadOnlyCollection<string>>(new Dictionary<string, ReadOnlyCollection<string>>(_errors));

        public void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors)
        {
            foreach (var propertyName in _errors.Keys.Except(entityErrors.Keys).ToList())
                SetErrors(propertyName, new List<string>());

            foreach (var entry in entityErrors)
                SetErrors(entry.Key, entry.Value.ToList());
        }

        private void SetErrors(string propertyName, IList<string> errors)
        {
            if (errors.Count == 0)
            {
                if (!_errors.Remove(propertyName))
                    return;
            }
            else
            {
                _errors[propertyName] = new ReadOnlyCollection<string>(errors);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
