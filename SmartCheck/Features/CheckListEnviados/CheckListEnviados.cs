/*
 * View model for the sent-checklists tab that lists the selected zone's finished checklists. When
 * the page appears with no popup open, it subscribes to menu changes, sync completion and
 * sent-report notifications, then loads the list. Menu changes reload only when the zone differs
 * from the last loaded one, a finished sync always reloads, and a sent notification marks matching
 * rows in place. Disappearing disposes the subscriptions only when no popup is open, so a popup
 * over the page keeps them alive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.VDOs;
using SmartCheck.Services;
using SmartCheck.Services.ExpiredToken;
using SmartCheck.Services.Syncronization;

namespace SmartCheck.Features.CheckListEnviados
{
	public class CheckListEnviadosViewModel : BaseTemplateViewModel
	{
		IDisposable menuListChangedSubscription;
		IDisposable ReportSendedSubscription;

		private ObservableCollection<VDO_ChecklistEnded> reporstEnded;
		string zoneSelectedName;
		string tabSelectedText;

		public CheckListEnviadosViewModel()
		{
			TabSelectedText = Shared.SelectedTabType.Enviados.ToString();
		}

		public override Task AppearingAsync()
		{
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
			{

				menuListChangedSubscription = Shared.Instance.OnMenuListChangedSubject.Subscribe(this.OnMenuListChanged);
				SyncEndSubcription = SyncManagerAppProcces.Instance.OnFinishedSyncObserv.Subscribe(OnEndSyncDownloadProcess);
				ReportSendedSubscription = SendReportManager.Instance.OnSendedReportOkObserv.Subscribe(OnReportSended); 
				LoadUIDataPage();
			}
			return base.AppearingAsync();
		}

		void OnEndSyncDownloadProcess(bool isFinished)
		{
			if (isFinished)
			{
				LoadUIDataPage();
			}
		}

		void OnMenuListChanged(string namePage)
		{
			if (namePage.Equals("Enviados"))
			{
				// ZoneSelectedName holds the zone of the last load, so reopening the tab on the
				// same zone skips the reload.
				if (ZoneSelectedName != Shared.Instance.ZoneSelected?.ZoneName)
				{
					LoadUIDataPage();
				}
			}
		}

		/// <summary>
		/// Nothing is loaded while the session is expired, and the loading flag is left untouched.
		/// </summary>
		async void LoadUIDataPage()
		{
			if (!ExpiredTokenService.IsExpiredSession)
			{
				IsRunningLoading = true;
				ZoneSelectedName = Shared.Instance.ZoneSelected.ZoneName;
				// LoadListData catches its own exceptions, so the loading flag is reset even when
				// a query fails.
				await LoadListData();
				IsRunningLoading = false;
			}
		}

		public async Task LoadListData()
		{
			try
			{
				List<VDO_ChecklistEnded> totalChecklistSend = new List<VDO_ChecklistEnded>();
				// Reports still waiting in the write database come first, followed by those
				// already in the sync database.
				List<VDO_ChecklistEnded> reportSendedInWriteDB = await DAO_ChecklistEnviados.GetToSendFinalizadosReportDBList(Shared.Instance.ZoneSelected.ZoneUid);
				List<VDO_ChecklistEnded> reportSendedInSyncDB = await DAO_ChecklistEnviados.GetEnviadosSyncDBList(Shared.Instance.ZoneSelected.ZoneUid);
				totalChecklistSend.AddRange(reportSendedInWriteDB);
				totalChecklistSend.AddRange(reportSendedInSyncDB);
				// Replacing the whole collection raises one property change instead of one per
				// added item.
				ReporstEnded = new ObservableCollection<VDO_ChecklistEnded>(totalChecklistSend);
			} 
			catch (Exception exception)
			{
				// On failure the previous list stays bound.
				Console.WriteLine($"Excepción controlada en ChecklistEnviadosViewModel/CargarChecklist: {exception.Message}");
			}
		}

		public ObservableCollection<VDO_ChecklistEnded> ReporstEnded
		{
			get { return reporstEnded; }
			set { SetProperty(ref reporstEnded, value); }
		}
		public string ZoneSelectedName
		{
			get { return zoneSelectedName; }
			set { SetProperty(ref zoneSelectedName, value); }
		}
		public string TabSelectedText
		{
			get { return tabSelectedText; }
			set { SetProperty(ref tabSelectedText, value); }
		}

		public override void Disappearing()
		{
			if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 0)
			{
				menuListChangedSubscription?.Dispose();
				SyncEndSubcription?.Dispose();
				ReportSendedSubscription?.Dispose();
			}
		}

		void OnReportSended (string reportUid)
		{
			// The null check turns this into a no-op until the first load has finished.
			for (int i = 0; ReporstEnded != null && i < ReporstEnded.Count; i++)
			{
				if (ReporstEnded[i].ReportUid.Equals(reportUid))
				{
					VDO_ChecklistEnded reportUpdated = ReporstEnded[i];
					reportUpdated.IsSendedReport = true;
					// Setting the item back through the indexer raises a Replace notification, so
					// the bound row redraws.
					ReporstEnded[i] = reportUpdated;
				}
			}
		}
	}

}
