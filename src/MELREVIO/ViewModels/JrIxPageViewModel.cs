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
	/// <summary>
	/// View model for entering the materials used on one service task; it works the same way as the
	/// equipment page and also lets rows be deleted.
	/// </summary>
	public class JrIxPageViewModel: Cyrotor.ViewModels.ViewModelBase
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
		public JrResources ActivceJrServiceResources
		{
			get { return _activeJrServiceResources; }
			set 
			{
				// Saves the outgoing task's materials before the new one is set, so they are
				// stored under that task's IDs.
				PersistJrIx();
				SetProperty(ref _activeJrServiceResources, value); 
			}
		}

		private string _activeInputHeader = "";
		public string ActiveInputHeader
		{
			get { return _activeInputHeader; }
			set { SetProperty (ref _activeInputHeader, value); }
		}

		private List<Cyrotor.Controls.GridEntryColumn> _materialUtilizationColumns;

		public List<Cyrotor.Controls.GridEntryColumn> MaterialUtilizationColumns
		{
			get { return _materialUtilizationColumns; }
			set { SetProperty(ref _materialUtilizationColumns, value); }
		}

		public JrIxPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator, IPageDialogService pageDialogService)
		{
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;
			_pageDialogService = pageDialogService;

			_materialUtilizationColumns = new List<Cyrotor.Controls.GridEntryColumn>();
			_materialUtilizationColumns.Add(
				new Cyrotor.Controls.GridEntryColumn()
				{
				    HeaderText = "Item", PropertyName = "ItemDescription",
					Type = Cyrotor.Controls.GridEntryColumnType.Label,
					Width = new GridLength(.85, GridUnitType.Star)
				});
			_materialUtilizationColumns.Add(
				new Cyrotor.Controls.GridEntryColumn()
				{
					HeaderText = "Qty", PropertyName = "QtyUsed",
					Type = Cyrotor.Controls.GridEntryColumnType.DecimalEdit,
					Width = new GridLength(.15, GridUnitType.Star)
				});
			// This column has no header or property and only holds the delete action.
			_materialUtilizationColumns.Add(
				new Cyrotor.Controls.GridEntryColumn()
				{
					HeaderText = "", PropertyName = "",
					Type = Cyrotor.Controls.GridEntryColumnType.ActionDelete,
					Width = new GridLength(.1, GridUnitType.Star)
				});

			AddMaterialCommand = new Prism.Commands.DelegateCommand(ExecuteAddMaterials);
			MaterialItemDeletedCommand = new Prism.Commands.DelegateCommand<JrIx>(ExecuteMaterialItemDeleted,CanExecuteMaterialItemDeleted);
		}

		public async override void OnNavigatedTo(NavigationParameters parameters)
		{
			IsBusy = true;
			// Keeps the setter from saving, and the delete command from running, while the page is
			// being filled.
			_userIfActive = false;

			Cyrotor.Services.Logger.BeginContext(str.JrIxPage);
			Logger.LogInfo("OnNavigatedTo JrIxPageViewModel");

			// The materials key is present only when coming back from the material picker; back
			// without it keeps the page, otherwise it is filled from the job report parameters.
			if (parameters.ContainsKey(str.Materials))
			{
				List<Material> materialItems = parameters[str.Materials] as List<Material>;
				if (materialItems != null)
				{
					foreach (Material tempItem in materialItems)
					{
						try
						{
							await IncludeMaterialItem(tempItem);
						}
						catch (Exception ex)
						{
							Logger.LogError(ex);
							await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered,Logger.FormatContextMessages(str.JrIxPage), str.Close);
						}
					}
				}
			}
			else if (parameters.GetNavigationMode() != NavigationMode.Back)
			{
				//instantiate and populate the page
				try
				{
					JrHeader = parameters [str.JobReport] as JrView;
					JrResourcesList = parameters [str.JrResources] as ObservableCollection<JrResources>;
					ActivceJrServiceResources = parameters [str.ActiveJrResource] as JrResources;
					EditIsEnabled = (bool) parameters[str.Enabled];
					// Throws when no active resource was passed; the catch below shows the alert.
					ActiveInputHeader = ActivceJrServiceResources.JrService.Task + "  Material";
				}
				catch (Exception ex)
				{
					Logger.LogError(ex);
					await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, Logger.FormatContextMessages(str.JrIxPage), str.Close);
				}
			}
			IsBusy = false;
			Cyrotor.Services.Logger.EndContext(str.JrIxPage);
			_userIfActive = true;
		}

		public override void ViewIsDisappearing ()
		{
			base.ViewIsDisappearing ();

			PersistJrIx();
		}

		public Prism.Commands.DelegateCommand AddMaterialCommand { get; set; }

		private async void ExecuteAddMaterials()
		{
			//instantiate a parameter set to send to the next page
			NavigationParameters parameters = new NavigationParameters();
			//include the active job report resources
			parameters.Add(str.ActiveJrResource, ActivceJrServiceResources);
			await _navigationService.NavigateAsync(str.SelectMaterialPage, parameters);
		}

		private string _AddMaterialCommandText = "\uf067 " + str.Add;
		public string AddMaterialCommandText {get{return _AddMaterialCommandText;}}

		public Prism.Commands.DelegateCommand<JrIx> MaterialItemDeletedCommand { get; set; }
		/// <summary>
		/// Removes the row only from the in-memory list; storage is updated when the list is next
		/// saved.
		/// </summary>
		async void ExecuteMaterialItemDeleted(JrIx item)
		{
			//we're going to ask the user if he/she wants to delete the item
			if (!await _pageDialogService.DisplayAlertAsync(str.Materials, str.Remove + " " + item.ItemDescription + "?", AppResources.OK, AppResources.CANCEL))
			{
				return;
			}

			//if they said yes then remove it
			ActivceJrServiceResources.JrServiceMaterial.Remove(item);
		}
		bool CanExecuteMaterialItemDeleted(JrIx item)
		{
			// Nothing notifies this command of a change, so what it returns is only known to be
			// current when it is evaluated.
			return item != null && !IsBusy && _userIfActive && EditIsEnabled;
		}

		//handle notifications
		override protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);
		}


		//persist the current jrix
		private async void PersistJrIx()
		{
			if ((_userIfActive) && ActivceJrServiceResources != null)
			{
				//get a simple list of the current jrix
				List<JrIx> jrIxList = new List<JrIx>();
				foreach(JrIx tempJrIx in ActivceJrServiceResources.JrServiceMaterial)
				{
					jrIxList.Add(tempJrIx);
				}

				//remove the stored ones
				try
				{
					// Deletes the stored rows keyed by the task's stop service and budget,
					// then writes the current list, so deletes and quantity edits are applied
					// together.
					await JrRepository.RemoveJrIxForBudgetAsync(ActivceJrServiceResources.JrService.StopServiceID,ActivceJrServiceResources.JrService.BudgetID);

					//add the new ones
					await JrRepository.AddToJrIxAsync(jrIxList);
				}
				catch (Exception ex)
				{
					Logger.LogError (ex);
					await _pageDialogService.DisplayAlertAsync(str.Probems_were_encountered, "Saving Material utilization: " + ex.Message, str.Close);
				}
			}
		}

		//include this item on this job report
		private async Task IncludeMaterialItem(Material item)
		{
			//see if this is already on the list
			if (ActivceJrServiceResources.JrServiceMaterial.FirstOrDefault(jrIx => item.CatalogItemID == jrIx.CatalogItemID) == null) 
			{
				//build the new item
				JrIx jrIx = new JrIx
				{
					CatalogItemID = item.CatalogItemID,ItemDescription = item.ItemDescription,
					BudgetID = ActivceJrServiceResources.JrService.BudgetID,
					VisitNo = ActivceJrServiceResources.JrService.VisitNo, StopID = ActivceJrServiceResources.JrService.StopID, 
					StopServiceID = ActivceJrServiceResources.JrService.StopServiceID, SvcVisitID = ActivceJrServiceResources.JrService.SvcVisitID
				};
				await JrRepository.AddToJrIxAsync(new List<JrIx>{jrIx});
				ActivceJrServiceResources.JrServiceMaterial.Add(jrIx);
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
		private bool _userIfActive;
	}
}
