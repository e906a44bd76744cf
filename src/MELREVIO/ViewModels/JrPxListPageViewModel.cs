/*
 * Shows JrPxView records grouped under one header per ServicePerformedFor value, where tapping a
 * header expands or collapses its entries. OnNavigatedTo loads every record into _allTimesheets.
 * TestCommand builds empty, unselected headers from that list. HeaderSelectedCommand fills a
 * header from the same list when it becomes selected and empties it when deselected.
 * TimesheetsGrouped starts empty, and only TestCommand adds headers to it.
 */
using MELREVIO.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Cyrotor.Extensions;
using Cyrotor.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MELREVIO.ViewModels
{
    public class JrPxListPageViewModel : ViewModelBase
    {
        private JrView _jr;

        /// <summary>
        /// Starting with an empty list means TestCommand and header taps before the load yield no
        /// headers or entries instead of a null dereference.
        /// </summary>
        [SuppressMessage("Microsoft.CodeAnalysis", "RECS0122:Initializing field with default value is redundant", Justification = "Can't live without this!")]
        private List<JrPxView> _allTimesheets = new List<JrPxView>();
        private ObservableCollection<Grouping<TimesheetsForStop, JrPxView>> _timesheetsGrouped;

        public ObservableCollection<Grouping<TimesheetsForStop, JrPxView>> TimesheetsGrouped
        {
            get { return _timesheetsGrouped; }
            set { SetProperty(ref _timesheetsGrouped, value); }
        }

        public JrPxListPageViewModel(
            INavigationService navigationService, IPageDialogService pageDialogService)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;

            TimesheetsGrouped = new ObservableCollection<Grouping<TimesheetsForStop, JrPxView>>();

            #region Optionally remove
            TestCommand = new DelegateCommand(ExecuteTest);

            #endregion
        }

        #region Optionally remove
        public DelegateCommand TestCommand { get; set; }
        private void ExecuteTest()
        {
        // GroupBy keeps groups in order of first appearance, so sorting by CrewmemberTag first
        // orders headers by the smallest tag in each group. For example, tags B, A, C under stops
        // X, Y, X sort to A(Y), B(X), C(X), giving headers Y then X.
        var stuff =  _allTimesheets.OrderBy(ts => ts.CrewmemberTag)
                            .GroupBy(ts => ts.ServicePerformedFor)
                            .Select(g => new Grouping<TimesheetsForStop, JrPxView>(
                                 new TimesheetsForStop()
                                 {
                                     ServicePerformedFor = g.First()?.ServicePerformedFor,
                                     Selected = false
                                 }, new List<JrPxView>()));
            // Cleared first, so a second run shows the same headers rather than another set.
            TimesheetsGrouped.Clear();
            foreach (var s in stuff)
            {
                TimesheetsGrouped.Add(s);
            }
        }
        #endregion //Optionally remove

        public class TimesheetsForStop
        {
            public string ServicePerformedFor { get; set; }
            public bool Selected { get; set; }
        }

        public DelegateCommand<Grouping<TimesheetsForStop, JrPxView>> HeaderSelectedCommand
        {
            get
            {
                // A new command is created on every read of this property. Selecting appends each
                // record whose ServicePerformedFor matches the header, in load order. Deselecting
                // empties the group, so the next selection refills it without duplicates.
                return new DelegateCommand<Grouping<TimesheetsForStop, JrPxView>>((stop) =>
                {
                    if (stop == null) return; //shouldn't ever happen
                    stop.Key.Selected = !stop.Key.Selected;
                    if (stop.Key.Selected)
                    {
                        foreach (var ts in _allTimesheets)
                        {
                            if (ts.ServicePerformedFor == stop.Key.ServicePerformedFor)
                            {
                                stop.Add(ts);
                            }
                        }
                    }
                    else
                    {
                        stop.Clear();
                    }
                });
            }
        }

        public override async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Replaces the list rather than updating it, so headers already expanded keep their
            // old entries until collapsed.
            _allTimesheets = await JrRepository.GetAllJrPxAsync();
        }
    }
}
