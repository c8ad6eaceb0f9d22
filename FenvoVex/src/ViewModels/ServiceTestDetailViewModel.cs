/*
 * Shows a service test result in the view by grouping its summary entries by their Group value
 * into a bindable collection, along with a flag for when there is nothing to show. Navigation
 * supplies the result through query parameters. ApplyQueryAttributes stores it and then calls
 * UpdateDisplay, which rebuilds TestSummary and HasNoData from it. The property setters raise
 * change notifications only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels
{
    public class ServiceTestDetailViewModel : BaseViewModel
    {
        ServiceTestResult serviceTestResult;
        ObservableCollection<Grouping<string, ServiceTestSummary>> testSummary;
        bool hasNoData;

        #region Constructor
        public ServiceTestDetailViewModel(INavigationService navigationService, IPopupService popupService)
            : base(navigationService, popupService)
        {
        }

        #endregion

        #region Properties

        public ServiceTestResult ServiceTestResult
        {
            get { return serviceTestResult; }
            set {
                    // Assigning an equal value returns early, so no redundant PropertyChanged
                    // event reaches bindings.
                    if (Equals(serviceTestResult, value)) return;
                    serviceTestResult = value;
                    OnPropertyChanged(nameof(ServiceTestResult));
                }
        }

        public ObservableCollection<Grouping<string, ServiceTestSummary>> TestSummary
        {
            get { return testSummary; }
            set {
                if (Equals(testSummary, value)) return;
                testSummary = value;
                OnPropertyChanged(nameof(TestSummary));
            }
        }

        public bool HasNoData
        {
            get { return hasNoData; }
            set { if (hasNoData == value) return;
                hasNoData = value;
                OnPropertyChanged(nameof(HasNoData));
            }
        }
        #endregion

        #region ViewModel lifecycle

        /// <summary>
        /// If the key is absent, the current result and display stay as they are; either way the
        /// parameter dictionary is emptied in the finally block, even when reading fails.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("serviceTestResult"))
                {
                    // Exceptions from GetValue or UpdateDisplay are logged and swallowed, not
                    // rethrown to the navigation caller.
                    ServiceTestResult = parameters.GetValue<ServiceTestResult>("serviceTestResult");
                    UpdateDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                parameters.Clear();
            }
        }

        void UpdateDisplay()
        {
            Logger.LogEvent("Executing UpdateDisplay", this);

            // Starting from an empty collection leaves TestSummary non-null when ServiceTestResult
            // is null.
            TestSummary = new ObservableCollection<Grouping<string, ServiceTestSummary>>();

            if (ServiceTestResult != null)
            {
                // GroupBy keeps keys in order of first appearance: entries with groups A, B, A
                // give group A with two items, then group B with one.
                var query = ServiceTestResult.TestSummary.GroupBy(item => item.Group)
                                                          .Select(itemGroup => new Grouping<string, ServiceTestSummary>(itemGroup.Key, itemGroup));

                TestSummary = new ObservableCollection<Grouping<string, ServiceTestSummary>>(query);
            }

            // With TestSummary always set above, this is true when there is no result or it has no
            // entries.
            HasNoData = TestSummary == null || TestSummary.Count < 1;
            Logger.LogEvent("Display has been updated successfully", this);
        }
        #endregion
    }
}
