/*
 * Lists the periodic checklists of the zone selected in Shared. It reloads when the page appears,
 * when a sync finishes successfully, and when the menu picks Periodicos for a different zone.
 * Subscriptions are made on appearing and disposed on disappearing, in both cases only when no
 * popup is open, so a popup over the page neither doubles nor drops them. Choosing a row stores a
 * periodic VDO_Checklist in Shared and opens the template checklist page.
 */
using SmartCheck.Base;
using SmartCheck.Common;
using static SmartCheck.Common.Shared;
using SmartCheck.Localization;
using SmartCheck.Models;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.Syncronization;

using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Rg.Plugins.Popup.Services;

namespace SmartCheck.Features.CheckListPeriodicos
{
	/* Plantillas periodicas de la zona: una fila por vencimiento de su programacion (NCrontab), las caducadas en rojo */
	public class CheckListPeriodicosViewModel : BaseTemplateViewModel
	{
		private IDisposable menuListChangedSubscription;

		private string zoneSelectedName;

		private ObservableCollection<VDO_PeriodicChecklist> checkLists;

		private string tabSelectedText;

		public CheckListPeriodicosViewModel ()
		{
			SelectedChecklistCommand = new Command<VDO_PeriodicChecklist>(SelectedChecklist);

			TabSelectedText = SelectedTabType.Periodicos.ToString();
		}


		public override Task AppearingAsync ()
		{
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
			if (isFinished) {
				LoadUIDataPage ();
			}
		}


		void OnMenuListChanged(string namePage)
		{
			// Reloads only for the Periodicos page, and only when the selected zone's name differs
			// from the last one loaded; with no zone selected the comparison is against null.
			if (namePage.Equals("Periodicos") && ZoneSelectedName != Shared.Instance.ZoneSelected?.ZoneName)
			{
				LoadUIDataPage();
			}
		}


		private async void LoadUIDataPage()
		{
			// With an expired session nothing loads and the previous list stays on screen.
			if (!ExpiredTokenService.IsExpiredSession)
			{
				IsRunningLoading = true;

				ZoneSelectedName = Shared.Instance.ZoneSelected?.ZoneName;

				// When no zone is selected, a null zone uid is passed to the query.
				CheckLists = new ObservableCollection<VDO_PeriodicChecklist>(await DAO_ChecklistPeriodicos.GetPeriodicosList(Shared.Instance.ZoneSelected?.ZoneUid));

				IsRunningLoading = false;
			}
		}


		#region Binding

		public string ZoneSelectedName
		{
			set { SetProperty(ref zoneSelectedName, value); }
			get { return zoneSelectedName; }
		}

		public ObservableCollection<VDO_PeriodicChecklist> CheckLists {
			set { SetProperty(ref checkLists, value); }
			get { return checkLists; }
		}

		public string TabSelectedText
		{
			set { SetProperty(ref tabSelectedText, value); }
			get { return tabSelectedText; }
		}

		#endregion


		#region Selected Checklist

		public Command SelectedChecklistCommand { get; set; }

		/* Abre el informe ya comenzado de ese vencimiento, o crea uno nuevo con su fecha prevista */
		public async void SelectedChecklist (VDO_PeriodicChecklist periodic)
		{
			// A row with no report yet asks for confirmation first, and cancelling leaves Shared
			// untouched. A row that already has a report opens without asking.
			if (periodic.ReportUid == null && !await Application.Current.MainPage.DisplayAlert(
				AppResources.txt_Attention, AppResources.txt_CreateReport, AppResources.txt_Accept, AppResources.txt_Cancel))
			{
				return;
			}

			// An existing report keeps its uid, a new one gets an upper-case GUID, and the
			// template data and dates go with it to the checklist page.
			Shared.Instance.VDOTemplateSelected = new VDO_Checklist
			{
				ReportUid = periodic.ReportUid ?? Guid.NewGuid().ToString().ToUpper(),
				TemplateUid = periodic.TemplateUid,
				TemplateName = periodic.TemplateName,
				TemplateDescription = periodic.TemplateDescription,
				ReportStartDate = periodic.ReportStartDate,
				ExpectedDate = periodic.ExpectedDate,
				IsPeriodic = true
			};
			await Shell.Current.GoToAsync("//ContentApp/ChecklistTemplates/TemplateChecklist", false);
		}

		#endregion


		public override void Disappearing ()
		{
			if (PopupNavigation.Instance.PopupStack.Count == 0)
			{
				menuListChangedSubscription?.Dispose();
				SyncEndSubcription?.Dispose();
			}
		}
	}
}
