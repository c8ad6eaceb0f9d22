/*
 * Internal contract for validatable objects: validation can be switched on or off, run on demand,
 * and its errors read or replaced as a whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FenvoVex.Common.Validation
{
    internal interface IValidatableBase
    {
        bool IsValidationEnabled { get; set; }

        Validator Errors { get; }
        bool ValidateProperties();

        event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Errors come keyed by string, each key holding a read-only list of strings, the same
        /// shape SetAllErrors takes.
        /// </summary>
        ReadOnlyDictionary<string, ReadOnlyCollection<string>> GetAllErrors();

        void SetAllErrors(IDictionary<string, ReadOnlyCollection<string>> entityErrors);
    }
}
