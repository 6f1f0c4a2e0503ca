/*
 * Lists the in-progress checklist reports for the currently selected zone and lets the user open
 * or delete one. AppearingAsync subscribes to the shared menu-change stream and the sync-finished
 * stream, then loads the list; both streams can trigger another load later. Each load reads the
 * reports for the selected zone's uid and replaces the bound collection. Opening a report first
 * checks its template items for missing document paths and offers to download the photos.
 * Disappearing disposes both subscriptions.
 */
using SmartCheck.Base;
using SmartCheck.Common;
using static SmartCheck.Common.Shared;
using SmartCheck.Features.Popups;
using SmartCheck.Localization;
using SmartCheck.Models;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.Services;
using SmartCheck.Services.DeleteDataFromDB;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.Syncronization;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace SmartCheck.Features.CheckListEnCurso
{
	public class CheckLitsEnCursoViewModel : BaseTemplateViewModel
	{
		/// <summary>
		/// Created in AppearingAsync and disposed in Disappearing.
		/// </summary>
		private IDisposable menuListChangedSubscription;

		/// <summary>
		/// Zone name the list was last loaded for. OnMenuListChanged compares it with the current
		/// zone to skip needless reloads.
		/// </summary>
		private string zoneSelectedName;

		
		private ObservableCollection<VDO_Checklist> checkLists;


		#region Properties

		private SelectedTabType currentSelectedTabPage;
		private string tabSelectedText;

		#endregion

		/// <summary>
		/// Binds the commands to their handlers and starts the tab text at the EnCurso value.
		/// </summary>
		public CheckLitsEnCursoViewModel ()
		{
			SelectedChecklistCommand = new Command<VDO_Checklist>(SelectedChecklist);
			DeleteChecklistCommand = new Command<VDO_Checklist>(DeleteChecklist);

			TabSelectedText = SelectedTabType.EnCurso.ToString();
		}


		public override Task AppearingAsync ()
		{
			// Disappearing has the same check, so while a popup is open the page neither
			// subscribes nor disposes. The existing subscriptions and the loaded list stay as they
			// are.
			if (PopupNavigation.Instance.PopupStack.Count == 0)
			{

                menuListChangedSubscription = Shared.Instance.OnMenuListChangedSubject.Subscribe(OnMenuListChanged);

				SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);

				LoadUIDataPage();
			}

			return base.AppearingAsync ();
		}


		private void OnEndSyncDownloadProcess (bool isFinished)
		{
			// A false value from the sync stream leaves the list untouched.
			if (isFinished) {
				LoadUIDataPage ();
			}
		}


        void OnMenuListChanged(string namePage)
		{
            // Reloads only for the "EnCurso" page, and only when the zone differs from the one
            // last loaded. For example, a stored "A" and a current "A" cause no reload.
            if (namePage.Equals("EnCurso"))
			{
                if (ZoneSelectedName != Shared.Instance.ZoneSelected?.ZoneName)
				{
					LoadUIDataPage();
				}
			}
		}


        /// <summary>
        /// Runs as async void, so callers do not wait for it. When the session has expired, nothing
        /// happens and the loading flag is not raised.
        /// </summary>
        private async void LoadUIDataPage()
		{
            if (!ExpiredTokenService.IsExpiredSession)
			{
				IsRunningLoading = true;

                // Stored before the query so later menu changes compare against this zone. It is
                // null when no zone is selected.
                ZoneSelectedName = Shared.Instance.ZoneSelected?.ZoneName;

				await CargarChecklist();

                IsRunningLoading = false;
            }
		}


		/// <summary>
		/// A failed query is only logged, and the previous collection stays bound.
		/// </summary>
		public async Task CargarChecklist()
		{
			try
			{
                List<VDO_Checklist> vDOChecklists = await DAO_Report.GetReportsInCourseByZone(Shared.Instance.ZoneSelected?.ZoneUid, GlobalKeys.ReportsDatabase);

				// A new collection is assigned instead of refilling the old one, so the view gets
				// one property change for the whole list.
				CheckLists = new ObservableCollection<VDO_Checklist>(vDOChecklists);
			}
			catch (Exception e)
			{
                System.Console.WriteLine("Excepción controlada en CheckLitsEnCursoViewModel/CargarChecklist: " + e.Message);
            }
		}


		#region Binding

		public string ZoneSelectedName
		{
			set { SetProperty(ref zoneSelectedName, value); }
			get { return zoneSelectedName; }
		}


		public ObservableCollection<VDO_Checklist> CheckLists {
			set { SetProperty(ref checkLists, value); }
			get { return checkLists; }
		}


		public SelectedTabType CurrentSelectedTabPage
		{
			set { SetProperty(ref currentSelectedTabPage, value); }
			get { return currentSelectedTabPage; }
		}


		public string TabSelectedText
		{
			set { SetProperty(ref tabSelectedText, value); }
			get { return tabSelectedText; }
		}

		#endregion


		#region Selected Checklist

		public Command SelectedChecklistCommand { get; set; }

		public async void SelectedChecklist (VDO_Checklist vdoCheckListTemplate)
		{
			var items = await DAO_Template.GetItemWithDocumentForTemplate(vdoCheckListTemplate.TemplateUid);

			var itemWithDocument = items;

			// An item with an empty or null document path means its photo is not stored locally
			// yet.
			if(itemWithDocument.Any(x => 
				string.IsNullOrEmpty(x.DocumentPath)))
			{
				// The dialog and download run in this queued callback, so SelectedChecklist
				// returns without waiting for them.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (await Application.Current.MainPage.DisplayAlert(
					AppResources.ResourceManager.GetString("txt_Attention"),
					AppResources.ResourceManager.GetString("txt_DownloadPhotosPopupTemplate"),
					AppResources.ResourceManager.GetString("txt_Accept"),
					AppResources.ResourceManager.GetString("txt_Cancel")))
					{
						var downloadPopup = new DownloadingTemplatePhotos(AppResources.ResourceManager.GetString("txt_DownloadPhotosTemplate") + vdoCheckListTemplate.TemplateName);

						await PopupNavigation.Instance.PushAsync(downloadPopup);

						var downloadResult = await downloadPopup.DownloadPhotos(itemWithDocument);

						await PopupNavigation.Instance.PopAsync();

						// Only the exact result "OK" counts as success. Any other result shows an
						// error and does not navigate.
						if (!downloadResult.Equals("OK"))
						{
							await Application.Current.MainPage.DisplayAlert(
								AppResources.ResourceManager.GetString("txt_Attention"),
								AppResources.ResourceManager.GetString("txt_ErrorDownloadPhotosPopupTemplate"),
								AppResources.ResourceManager.GetString("txt_Accept"));
						}
						else
						{
							Shared.Instance.VDOTemplateSelected = vdoCheckListTemplate;
							await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist");
						}

					}
					else
					{
						// Declining the download still opens the template, just without the
						// photos.
						Shared.Instance.VDOTemplateSelected = vdoCheckListTemplate;
						await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist");
					}
				});
			}
			else
			{
				Shared.Instance.VDOTemplateSelected = vdoCheckListTemplate;
				await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist");
			}
		}
		#endregion


		#region Delete Checklist

		public Command DeleteChecklistCommand { get; set; }

		/// <summary>
		/// Asks for confirmation, then deletes the report's in-progress data by its uid.
		/// </summary>
		private async void DeleteChecklist(VDO_Checklist report)
		{
			try
			{
				bool response = await Application.Current.MainPage.DisplayAlert(
					AppResources.ResourceManager.GetString("txt_Attention"),
					AppResources.ResourceManager.GetString("txt_ConfirmDeleteChecklist"),
					AppResources.ResourceManager.GetString("txt_Accept"),
					AppResources.ResourceManager.GetString("txt_Cancel"));

					if (response == true)
					{
						bool result = await DeleteReportDataService.DeleteReportDataInProgressRecursiveByUID(report.ReportUid);

						if (result)
						{
							// The report is removed from the bound collection in place, so the
							// list updates without a reload.
							CheckLists.Remove(report);
						}
						else
						{
							// A false result shows the not-found message and keeps the item in the
							// list.
							await Application.Current.MainPage.DisplayAlert(
							AppResources.ResourceManager.GetString("txt_Attention"),
							AppResources.ResourceManager.GetString("txt_DeleteChecklistNotFound"),
							AppResources.ResourceManager.GetString("txt_Accept"));
						}
					}
			}
			catch (Exception e)
			{
                // Any exception from the dialog or the delete is logged and reported with a
                // generic error alert.
                System.Console.WriteLine("Excepción controlada en CheckLitsEnCursoViewModel/DeleteChecklist: " + e.Message);

                await Application.Current.MainPage.DisplayAlert(
					AppResources.ResourceManager.GetString("txt_Attention"),
					AppResources.ResourceManager.GetString("txt_ErroDeletingChecklist"),
					AppResources.ResourceManager.GetString("txt_Accept"));
			}
		}

		#endregion


		public override void Disappearing ()
		{
			// Paired with the same check in AppearingAsync, so a popup covering the page does not
			// cancel the subscriptions.
			if (PopupNavigation.Instance.PopupStack.Count == 0)
			{
				menuListChangedSubscription?.Dispose();
                SyncEndSubcription?.Dispose();
			}
		}
	}
}
