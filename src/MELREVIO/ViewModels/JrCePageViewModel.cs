/*
 * Edits the equipment rows (JrCe) attached to one job report task, shown as a grid with an item
 * label and an editable quantity. On a first navigation it takes the job report, its resource
 * list, the active task resources and an edit flag from the parameters. When the parameters carry
 * an equipment list, it appends each item not already present and stores each new row at once. The
 * rows are saved by deleting the stored rows for the task's stop service and budget, then writing
 * the in-memory list back. That save runs whenever the active task resources are replaced and when
 * the view disappears, but only after OnNavigatedTo has finished.
 */
using Prism.Services;
using Prism.Events;
using System;
using Xamarin.Forms;
using MELREVIO.Resx;
using MELREVIO.Models;
using Prism.Navigation;
using MELREVIO.ViewModels;
using MELREVIO.Views;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Services;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace MELREVIO.ViewModels
{
	public class JrCePageViewModel: Cyrotor.ViewModels.ViewModelBase
	{
		private JrView _JrHeader;

		public JrView JrHeader
		{
			get { return _JrHeader; }
			set { SetProperty(ref _JrHeader, value); }
		}

		private ObservableCollection<JrResources> _jrResourcesList;

		public ObservableCollection<JrResources> JrResourcesList
		{
			get { return _jrResourcesList; }
			set { SetProperty(ref _jrResourcesList, value); }
		}

		private JrResources _activeJrServiceResources;

		/// <summary>
		/// PersistJrCe runs before SetProperty, so it works on the resources being replaced. It
		/// does nothing while _userIfActive is false, so the first assignment made in OnNavigatedTo
		/// does not save.
		/// </summary>
		public JrResources ActivceJrServiceResources
		{
			get { return _activeJrServiceResources; }
			set 
			{
				//persist the current object before switching
				PersistJrCe();
				SetProperty(ref _activeJrServiceResources, value); 
			}
		}

		private string _activeInputHeader = "";
		public string ActiveInputHeader
		{
			get { return _activeInputHeader; }
			set { SetProperty (ref _activeInputHeader, value); }
		}

		private List<Cyrotor.Controls.GridEntryColumn> _EquipmentUtilizationColumns;

		public List<Cyrotor.Controls.GridEntryColumn> EquipmentUtilizationColumns
		{
			get { return _EquipmentUtilizationColumns; }
			set { SetProperty(ref _EquipmentUtilizationColumns, value); }
		}

		public JrCePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
		{
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;
			_pageDialogService = pageDialogService;

			// Widths are star proportions: .75 for the item label and .15 for the quantity editor.
			// Each column binds by property name to a JrCe row.
			_EquipmentUtilizationColumns = new List<Cyrotor.Controls.GridEntryColumn>();
			_EquipmentUtilizationColumns.Add(
				new Cyrotor.Controls.GridEntryColumn()
				{
				    HeaderText = "Item", PropertyName = "ItemDescription",
					Type = Cyrotor.Controls.GridEntryColumnType.Label,
					Width = new GridLength(.75, GridUnitType.Star)
				});
			_EquipmentUtilizationColumns.Add(
				new Cyrotor.Controls.GridEntryColumn()
				{
					HeaderText = "Qty", PropertyName = "QtyUsed",
					Type = Cyrotor.Controls.GridEntryColumnType.DecimalEdit,
					Width = new GridLength(.15, GridUnitType.Star)
				});
			AddEquipmentCommand = new Prism.Commands.DelegateCommand(ExecuteAddEquipment);
		}

		public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			List<Equipment> equipmentItems;

			IsBusy = true;
			// Cleared so that assigning ActivceJrServiceResources below cannot trigger a save
			// while the page is being filled; it is set back to true at the end.
			_userIfActive = false;

			Cyrotor.Services.Logger.BeginContext(str.JrCePage);
			Logger.LogInfo("OnNavigatedTo JrCePageViewModel");
			//check to see if this is a return with new equipment
			if (parameters.ContainsKey(str.Equipment))
			{
				// With an equipment list, only new rows are added. A back navigation without one
				// leaves the page as it was. Any other navigation refills the page from the job
				// report parameters. A value that is not a List<Equipment> gives null, and nothing
				// is added.
				equipmentItems = parameters[str.Equipment] as List<Equipment>;
				if (equipmentItems != null)
				{
					foreach(Equipment tempItem in equipmentItems)
					{
						// Each item has its own try, so one failure shows an alert and the
						// remaining items are still added.
						try
						{
							await IncludeEquipmentItem(tempItem);
						}
						catch (Exception ex)
						{
							Logger.LogError(ex);
							await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,Logger.FormatContextMessages(str.JrCePage), str.Close);
						}
					}
				}
			}
			else if (parameters.GetNavigationMode() != NavigationMode.Back)
			{
				//instantiate and populate the page
				try
				{
					// A null or non-bool Enabled value, or a null active resource when the header
					// text is built, throws and is caught below. The page is then left partly
					// filled.
					JrHeader = parameters [str.JobReport] as JrView;
					JrResourcesList = parameters [str.JrResources] as ObservableCollection<JrResources>;
					ActivceJrServiceResources = parameters [str.ActiveJrResource] as JrResources;
					EditIsEnabled = (bool) parameters[str.Enabled];
					ActiveInputHeader = ActivceJrServiceResources.JrService.Task + "  Equipment";
				}
				catch (Exception ex)
				{
					Logger.LogError(ex);
					await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.JrCePage), str.Close);
				}
			}
			IsBusy = false;
			Cyrotor.Services.Logger.EndContext(str.JrCePage);
			_userIfActive = true;
		}

		public override void ViewIsDisappearing ()
		{
			base.ViewIsDisappearing ();

			// By now _userIfActive is true, so the current rows are written back.
			PersistJrCe();
		}

		//add equipment
		public Prism.Commands.DelegateCommand AddEquipmentCommand { get; set; }

		async private void ExecuteAddEquipment()
		{
			//instantiate a parameter set to send to the next page
			NavigationParameters parameters = new NavigationParameters();
			//include the active job report resources
			parameters.Add(str.ActiveJrResource, ActivceJrServiceResources);
			await _navigationService.NavigateAsync(str.SelectEquipmentPage, parameters);
		}
		private string _AddEquipmentCommandText = "\uf067 " + str.Add;
		public string AddEquipmentCommandText {get{return _AddEquipmentCommandText;}}

		//handle notifications
		override protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);
		}


		//persist the current jrce
		async private void PersistJrCe()
		{
			// Nothing is saved when the list is empty, so stored rows are not removed in that
			// case.
			if ((_userIfActive) && ActivceJrServiceResources != null && ActivceJrServiceResources.JrServiceEquipment.Count > 0)
			{
				//get a simple list of the current jrce
				List<JrCe> jrCeList = new List<JrCe>();
				// The copy is taken before the awaits, so the rows written are the ones present
				// when the save started.
				foreach(JrCe tempJrCe in ActivceJrServiceResources.JrServiceEquipment)
				{
					jrCeList.Add(tempJrCe);
				}

				//remove the stored ones
				try
				{
					// The delete key comes from the first row. Rows built in IncludeEquipmentItem
					// take StopServiceID and BudgetID from the task's JrService. Deleting and then
					// re-adding replaces the stored set, so quantity edits are written too.
					await JrRepository.RemoveJrCeForBudgetAsync(ActivceJrServiceResources.JrServiceEquipment[0].StopServiceID, ActivceJrServiceResources.JrServiceEquipment[0].BudgetID);

					//add the new ones
					await JrRepository.AddToJrCeAsync(jrCeList);
				}
				catch (Exception ex)
				{
					Logger.LogError (ex);
					await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, "Saving Equipment utilization: " + ex.Message, str.Close);
				}
			}
		}

		//include this equipment item on this job report
		async private Task IncludeEquipmentItem(Equipment item)
		{
			//see if this is already on the list
			if (ActivceJrServiceResources.JrServiceEquipment.FirstOrDefault(jrCe => item.CeID == jrCe.CeID) == null) 
			{
				//build the new item
				JrCe jrCe = new JrCe
				{
				    CeID = item.CeID, CeCostCodeID = item.CeCostCodeID, ItemDescription = item.ItemDescription,
					BudgetID = ActivceJrServiceResources.JrService.BudgetID,
					VisitNo = ActivceJrServiceResources.JrService.VisitNo, StopID = ActivceJrServiceResources.JrService.StopID, 
					StopServiceID = ActivceJrServiceResources.JrService.StopServiceID, SvcVisitID = ActivceJrServiceResources.JrService.SvcVisitID
				};
				// The row is stored first and added to the list only after that succeeds. A CeID
				// already on the list is skipped, so picking an item twice changes nothing.
				await JrRepository.AddToJrCeAsync(new List<JrCe>{jrCe});
				ActivceJrServiceResources.JrServiceEquipment.Add(jrCe);
			}
		}

		//detect page readonly
		private bool _editIsEnabled;
		public bool EditIsEnabled
		{
			get { return _editIsEnabled; }
			set { SetProperty(ref _editIsEnabled, value); }
		}

		private string _jrHeaderText = "";
		public string JobReportHeaderText
		{
			get { return _jrHeaderText; }
			set { SetProperty (ref _jrHeaderText, value); }
		}

		/// <summary>
		/// Gate for PersistJrCe: false while OnNavigatedTo runs, true afterwards.
		/// </summary>
		private bool _userIfActive;
	}
}
