using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MELREVIO.Resx;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Cyrotor.Services;
using Prism.Navigation;
using Prism.Services;
using System.ComponentModel;
using MELREVIO.Models;

namespace MELREVIO.ViewModels
{
	/// <summary>
	/// Lists job reports for one of the last three days and lets the selected report be viewed or
	/// submitted.
	/// </summary>
	public class JrListPageViewModel : Cyrotor.ViewModels.ViewModelBase
	{
		private List<string> _ShowJrDateList;

		public List<string> ShowJrDateList {
			get { return _ShowJrDateList; }
			set { SetProperty(ref _ShowJrDateList, value); }
		}

		public JrListPageViewModel(INavigationService navigationService,
		                           IPageDialogService pageDialogService)
		{
			_ShowJrDateList = new List<string>();

			_navigationService = navigationService;
			_pageDialogService = pageDialogService;

			//initialize all of the commands
			JrSelectionCommand = new Prism.Commands.DelegateCommand<JrView>(ExecuteJrSelection, CanExecuteJrSelection);
			// Watching IsBusy and SelectedJr makes the button re-check whether it can run whenever
			// either one changes.
			SendCommand = new Prism.Commands.DelegateCommand(ExecuteSend, CanExecuteSend).
				ObservesProperty(()=> IsBusy).
				ObservesProperty(()=> SelectedJr);
			ViewJrCommand = new Prism.Commands.DelegateCommand(ExecuteViewJr, CanExecuteViewJr).
				ObservesProperty(()=> IsBusy).
				ObservesProperty(()=> SelectedJr);

			//build the command list
			CommandItemList = new List<Cyrotor.Interfaces.CommandableListItem>();
			CommandItemList.Add( new Cyrotor.Interfaces.CommandableListItem() { Command = ViewJrCommand, ItemText = "\uF022 " + str.View});
			CommandItemList.Add( new Cyrotor.Interfaces.CommandableListItem() { Command = SendCommand, ItemText = "\uF0EE " + str.Send});

			//internationalize the date list and the default value
			ShowJrDateList.Add(str.Today);
			ShowJrDateList.Add(str.Yesterday);
			ShowJrDateList.Add(str.TwoDaysAgo);

			SelectJrDatePrompt = str.SelectJrDatetoShow;
		}

		/// <summary>
		/// Setting the date fires the property-change handler, which already reloads the list. When
		/// the date changes, the list is therefore loaded twice; when it was already Today, only
		/// the explicit call below loads it.
		/// </summary>
		public async override void OnNavigatedTo (NavigationParameters parameters)
		{
			//whenever we hit this page we reset the view to show today's job reports
			SelectedShowJrDate = str.Today;
			await InitializeJrListAsync ();
		}

		private async Task InitializeJrListAsync()
		{
			Logger.BeginContext(str.JrListPage);
			Logger.LogInfo("InitializeJrListAsync");
			//get the job reports
			int numDaysAgo = 0;
			if (SelectedShowJrDate == str.Today)
			{
				numDaysAgo = 0;
			}
			else if(SelectedShowJrDate == str.Yesterday)
			{
				numDaysAgo = -1;
			}
			else if(SelectedShowJrDate == str.TwoDaysAgo)
			{
				numDaysAgo = -2;
			}

			try
			{
				IsBusy = true;
				// Both bounds are midnight of the same local day, so the range covers that one
				// day; for example, Yesterday on the 10th gives the 9th to the 9th.
				var fromDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				var toDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				fromDate = fromDate.AddDays(numDaysAgo);
				toDate = toDate.AddDays(numDaysAgo);
				var jrList = await JrRepository.GetJobReportsInDateRangeAsync(fromDate, toDate);

				//convert the list to an observable collection for the ux
				JrList = new ObservableCollection<JrView>(jrList);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex);
				await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,Logger.FormatContextMessages(str.JrListPage),str.Close);
			}
			finally
			{
				Logger.EndContext(str.JrListPage);
				IsBusy = false;
			}
		}

		private ObservableCollection<JrView> _jrList;

		public ObservableCollection<JrView> JrList
		{
			get { return _jrList; }
			set { SetProperty(ref _jrList, value); }
		}

		private JrView _selectedJr;

		public JrView SelectedJr
		{
			get { return _selectedJr; }
			set
			{ 
				SetProperty(ref _selectedJr, value); 
				JrIsSelected = _selectedJr == null ? false : true;
			}
 		}

		private bool _jrIsSelected;

		//handle changes of properties
		protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			//update the report based on the user's timeframe
			if (args.PropertyName == "SelectedShowJrDate")
			{
				ShowingJrHeader = "Job Reports for " + SelectedShowJrDate;
				await InitializeJrListAsync();
			}
		}

		public bool JrIsSelected
		{
			get { return _jrIsSelected; }
			set { SetProperty(ref _jrIsSelected, value); }
		}

		// the commandable list for the view
		public List<Cyrotor.Interfaces.CommandableListItem> CommandItemList { get; set; }

		// select a job report and do something based on a command
		public Prism.Commands.DelegateCommand<JrView> JrSelectionCommand { get; set; }

		private void ExecuteJrSelection(JrView jr)
		{
			if (SelectedJr != null)
				SelectedJr.IsSelected = false;
			SelectedJr = jr;
			if (SelectedJr != null)
				SelectedJr.IsSelected = true;
		}

		private bool CanExecuteJrSelection(JrView jr)
		{
			return !IsBusy;
		}

		public Prism.Commands.DelegateCommand SendCommand { get; set; }

		private string _sendCommandText = "\uf0ee " + str.Send;
		public string SendCommandText { get { return _sendCommandText; } }

		private async void ExecuteSend()
		{
			//check the connection before submitting
			IsBusy = true;
			string messageBoxMsg = "";

			try
			{
				if(!await ConCheck.AreWeConnected())
				{
					// Throwing sends the no-connection case through the same alert path as a
					// failed submit.
					throw new Exception(AppResources.MSG_NOT_CONNECTED);
				}

				//issue this command
				await JrRepository.SubmitJobReportAsync(SelectedJr);
				// Shows the report's status as it is after submitting.
				messageBoxMsg = AppResources.MSG_COMPLETED_OK_STATUS_IS_SET + " " + SelectedJr.Status;
			}
			catch (Exception ex)
			{
				messageBoxMsg = AppResources.MSG_PROBLEM_SUBMITTING_JOB_REPORT + " " + ex.Message;
				Logger.LogError(messageBoxMsg);
			}

			//display an alert
			await _pageDialogService.DisplayAlertAsync("Submit Job Report", messageBoxMsg, str.Close);

			// IsBusy stays set until the alert is closed, which keeps both commands disabled while
			// it is open.
			IsBusy = false;
		}

		private bool CanExecuteSend()
		{
			// The status rule is JrRepository.SubmitJobReportAsync's, which refuses with the reason.
			return !IsBusy && SelectedJr!=null;
		}

		//when the view command is clicked we route to the time page
		public Prism.Commands.DelegateCommand ViewJrCommand { get; set; }

		private async void ExecuteViewJr()
		{
			//instantiate a parameter set to send to the next page
			NavigationParameters parameters = new NavigationParameters();
			//the stop object
			try
			{
				// Any failure here, in loading the stop or in navigating, is caught and shown.
				var stop = await RouteStopRepository.GetRouteStopForJobReport(SelectedJr);
				parameters.Add(str.Stop, stop); 
				//add the job report
				parameters.Add(str.JobReport, SelectedJr);
				//display the stop timeclock view page
				await _navigationService.NavigateAsync(str.TimeclockPage, parameters);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex);
				await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, ex.Message, str.Close);
			}
		}

		private bool CanExecuteViewJr()
		{
			return !IsBusy && SelectedJr != null;
		}

		//the string that says to select a job report date
		private string _SelectJrDatePrompt;

		public string SelectJrDatePrompt {
			get { return _SelectJrDatePrompt; }
			set { SetProperty (ref _SelectJrDatePrompt, value); }
		}

		//the selected report date
		//do we have an incoming change in date? if so we signal a refresh of the job reports
		private string _SelectedShowJrDate;

		public string SelectedShowJrDate {
			get { return _SelectedShowJrDate; }
			set {
				SetProperty (ref _SelectedShowJrDate, value);
			}
		}

		private string _ShowingJrHeader;

		public string ShowingJrHeader {
			get { return _ShowingJrHeader; }
			set { SetProperty (ref _ShowingJrHeader, value); }
		}
	}
}
