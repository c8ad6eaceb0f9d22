/*
 * Holds diagnostic details for one appliance as bindable, validatable properties: last telemetry
 * time, firmware versions, server time and service test summaries. The LastTelemDate, UIVersion
 * and CCVersion setters raise notices for the derived LastTelemDateString and FirmwareVersion.
 * Those two are rebuilt from the stored fields on every read.
 */
using FenvoVex.Common.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenvoVex.Model
{
    public class ApplianceInfo : ValidatableBase
    {
        private string applianceId;
        private DateTime? lastTelemDate;
        private string serverTime;

        public ApplianceInfo()
        {
            // The summaries start as an empty sequence rather than null, so they can be enumerated
            // before any data is assigned.
            TestSummary = Enumerable.Empty<ServiceTestSummary>();
        }

        /// <summary>
        /// Appliance Id
        /// </summary>
        public string ApplianceId
        {
            get => applianceId;
            set => SetProperty(ref applianceId, value, nameof(ApplianceId));
        }

        /// <summary>
        /// Last time data was received from this appliance
        /// </summary>
        public DateTime? LastTelemDate
        {
            get => lastTelemDate;
            set
            {
                if (lastTelemDate == value)
                {
                    return;
                }
                lastTelemDate = value;
                OnPropertyChanged(nameof(LastTelemDateString));
                OnPropertyChanged(nameof(LastTelemDate));
            }
        }

        /// <summary>
        /// A Utc or Unspecified kind is converted to local time before formatting as the current
        /// culture's short date, a space and short time; a null date gives an empty string.
        /// </summary>
        public string LastTelemDateString => LastTelemDate == null
            ? string.Empty
            : LastTelemDate.Value.ToLocalTime().ToShortDateString() + " " + LastTelemDate.Value.ToLocalTime().ToShortTimeString();

        private string _uIVersion;
        public string UIVersion
        {
            get
            {
                return _uIVersion;
            }
            set
            {
                if (string.Equals(_uIVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                // A null or empty value is never stored, so the previous version stays and can't
                // be cleared here, yet FirmwareVersion is still notified.
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _uIVersion, value);
                }
                OnPropertyChanged(nameof(FirmwareVersion));
            }
        }

        private string _cCVersion;

        public string CCVersion
        {
            get
            {
                return _cCVersion;
            }
            set
            {
                if (string.Equals(_cCVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    SetProperty(ref _cCVersion, value);
                }
                // The same rule applies as for UIVersion: empty input keeps the old CC version.
                OnPropertyChanged(nameof(FirmwareVersion));
            }
        }

        public string FirmwareVersion
        {
            get
            {
                // UI comes first and each part carries a trailing space. UI "2.1" with CC "1.4"
                // gives "UI: 2.1 CC: 1.4 ", and with neither set the result is empty.
                var ccVersion = string.IsNullOrEmpty(_cCVersion) ? string.Empty : "CC: " + _cCVersion + " ";
                var uiVersion = string.IsNullOrEmpty(_uIVersion) ? string.Empty : "UI: " + _uIVersion + " ";
                return uiVersion + ccVersion;
            }
        }


        /// <summary>
        /// Date and time according to any timing server on the network
        /// </summary>
        public string ServerTime
        {
            get => serverTime;
            set => SetProperty(ref serverTime, value, nameof(ServerTime));
        }

        private IEnumerable<ServiceTestSummary> testSummary;
        public IEnumerable<ServiceTestSummary> TestSummary
        {
            get => testSummary;
            set => SetProperty(ref testSummary, value, nameof(TestSummary));
        }
    }
}
