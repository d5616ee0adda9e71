/*
 * Looks up products whose description matches a partial string through the global data layer,
 * publishes the matches in MatchingPLUs and selects the first match on the main thread.
 * GetProductsByDescription uses IsBusy both to refuse overlapping searches and as its retry-loop
 * condition. A data-layer timeout shows a prompt, forces a reconnect and repeats the query. A
 * success or any other error clears IsBusy and ends the loop. Selection, page command and match
 * list raise OnPropertyChanged so bindings refresh.
 */
using ZENVIVIO.RetailPDA.Exceptions;
using ZENVIVIO.RetailPDA.Helpers;
using ZENVIVIO.RetailPDA.Models;
using ZENVIVIO.RetailPDA.Services.DataLayer;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZENVIVIO.RetailPDA.ViewModels
{
    public class ProductSearchViewModel : ViewModel
    {
        #region constructor
        public ProductSearchViewModel()
        {
            MatchingPLUs = new ObservableRangeCollection<IPLULookupEntry>();
            // The task is kept so callers can await it; InitializationAsync has an empty body, so
            // it completes at once.
            this.Initialization = InitializationAsync();
        }
        public Task Initialization { get; private set; }

        #endregion constructor


        #region Public Methods
        /// <summary>
        /// Get a list of matching PLUs to the supplied description
        /// </summary>
        /// <param name="filterDescription">The partial description</param>
        /// <returns>List of matching IPLULookupEntry items</returns>

        public async Task<List<IPLULookupEntry>> GetProductsByDescription(string filterDescription)
        {
            Exception timeoutEx = null;
            IDataLayer DAL = GlobalData.DAL;

            // A concurrent call gets null rather than a list, so callers must handle null as well
            // as an empty result.
            if (IsBusy == true)       //Then can't do it.
                return null;          //Normally, should check before issue, however dialog modal so can only occur if ViewModel method is called internally
            IsBusy = true;

            List<IPLULookupEntry> pluList = new List<IPLULookupEntry>();

            // Only the finally block clears IsBusy, so the loop repeats only after a timeout
            // followed by a reconnect that did not throw.
            while (IsBusy == true)
            {
                bool retry = false;
                timeoutEx = null;
                try
                {
                    try
                    {
                        StartBusyTimer();
                        pluList = await DAL.GetPluDetailsByDescription(filterDescription);
                        // Assigning a new instance goes through the MatchingPLUs setter, which
                        // raises PropertyChanged so bindings pick up the fresh collection.
                        this.MatchingPLUs = new ObservableRangeCollection<IPLULookupEntry>();                       //This triggers
                        this.MatchingPLUs.ReplaceRange(pluList);            //This doesn't trigger
                    }
                    #region Exception handling
                    catch (DALTimeoutException ex)
                    {
                        timeoutEx = ex;
                    }
                    catch (Exception ex)
                    {
                        // Errors other than timeouts are only logged; pluList is then still the
                        // empty list created above, and that is what gets returned.
                        WRCommunication.AnalyticsLogException(ex);
                    }
                    #endregion Exception handling

                    if (timeoutEx != null)
                    {
                        WRCommunication.AnalyticsLogException((DALTimeoutException)timeoutEx);
                        await ActionSheetDisplayer.DisplayAlert("Still waiting", "Press OK to retry", "OK");
                        retry = true;
                    }
                    else
                        timeoutEx = null;
                }
                finally
                {
                    // If ForceConnect throws, IsBusy is cleared before rethrowing so later
                    // searches are not locked out, and the exception reaches the caller.
                    if (retry == true)
                    {      //about to retry
                        try
                        {
                            await DAL.ForceConnect();
                        }
                        catch
                        {
                            IsBusy = false;
                            throw;
                        }
                    }
                    else
                    {        //we've succeeded or failed
                        IsBusy = false;
                    }
                }
            }

            // The selection is queued to the main thread and may run after this method has
            // returned. The as cast leaves SelectedPLUEntry null if the first entry is not a
            // PLULookupEntry.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (pluList?.Count > 0)
                {
                    SelectedPLUEntry = pluList[0] as PLULookupEntry;
                }
            });
            return pluList;
        }
        #endregion Public methods

        #region Private methods
        private async Task InitializationAsync()
        {
        }

        #endregion Private methods


        /// <summary>
        /// Returns true only while no search is in progress.
        /// </summary>
        private bool CanExecuteMyCommand()
        {
            return !IsBusy;      //Can't do anything if we are busy
        }

        #region properties

        PLULookupEntry _selectedPLUEntry { get; set; }
        public PLULookupEntry SelectedPLUEntry
        {
            set
            {
                _selectedPLUEntry = value;
                OnPropertyChanged("SelectedPLUEntry");
            }
            get
            {
                return _selectedPLUEntry;
            }
        }

        #endregion properties



        string _pageCommand { get; set; }
        public string PageCommand
        {
            set
            {
                _pageCommand = value;
                OnPropertyChanged("PageCommand");
            }
            get
            {
                return _pageCommand;
            }
        }

        public ObservableRangeCollection<IPLULookupEntry> MatchingPLUs
        {
            set
            {
                matchingPLUs = value;
                OnPropertyChanged();
            }
            get
            {
                return matchingPLUs;
            }
        }
        ObservableRangeCollection<IPLULookupEntry> matchingPLUs;

        /// <summary>
        /// Formats to two decimals but drops them when they end in 00, e.g. 12.50 gives "12.50" and
        /// 12.00 gives "12".
        /// </summary>
        static string DoFormat(decimal myNumber)
        {
            var s = string.Format("{0:0.00}", myNumber);
            if (s.EndsWith("00"))
            {
                return ((int)myNumber).ToString("0");
            }
            else
            {
                return s;
            }
        }
    }

}
