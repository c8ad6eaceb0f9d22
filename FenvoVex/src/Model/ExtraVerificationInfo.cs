/*
 * Holds extra verification details: an info type, an alternative mobile app and a name string.
 * Each setter skips a value equal to the current one and otherwise stores it and raises the
 * property's change notification.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace FenvoVex.Model
{
    public class ExtraVerificationInfo : ValidatableBase
    {
        private EExtraVerificationInfoType _infoType;
        private MobileApp _alternativeMobileApp;
        private string _dsmName;

        public EExtraVerificationInfoType InfoType
        {
            get => _infoType;
            set
            {
                if (_infoType == value)
                    return;

                _infoType = value;
                OnPropertyChanged(nameof(InfoType));
            }
        }

        public MobileApp AlternativeMobileApp
        {
            get => _alternativeMobileApp;
            set
            {
                // MobileApp does not override Equals, so this is a reference check: a new instance
                // with identical fields still counts as a change and is announced.
                if (Equals(_alternativeMobileApp, value))
                    return;

                _alternativeMobileApp = value;
                OnPropertyChanged(nameof(AlternativeMobileApp));
            }
        }

        public string DsmName
        {
            get => _dsmName;
            set
            {
                if (string.Equals(_dsmName, value, StringComparison.Ordinal))
                    return;

                _dsmName = value;
                OnPropertyChanged(nameof(DsmName));
            }
        }
    }
}
