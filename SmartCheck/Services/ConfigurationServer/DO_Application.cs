/*
 * Downloads checklist data from the server zone by zone and stores each result list in the local
 * database. The zone list is read locally, and each zone's template-zone links are requested.
 * Every callback bulk-inserts its list and then queues the next requests, keyed by the UIDs it
 * received: templates, template items and header items, reports with their items and binaries,
 * then items, item binaries and finally binaries from the library server. Later requests carry the
 * IDs of requests they depend on in BlockingRequests. All inserts share the DBName file and go
 * through one lazily created instance.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Tools;
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.DOs;
using SmartCheck.ServerConfigs;

namespace SmartCheck.Services.ConfigurationServer
{
	public class DownloadDataByZone
	{
		#region Variables

		/// <summary>
		/// Shared instance, created on the first read of Instance.
		/// </summary>
		private static DownloadDataByZone instance;

		/// <summary>
		/// Database file name passed to every bulk insert in this class.
		/// </summary>
		private string DBName = "SmartCheckDB.db";

		#endregion

		#region Getters && Setters

		public static DownloadDataByZone Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DownloadDataByZone();
				}
				return instance;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Walks every locally stored zone and requests template-zone links only for zones with no
		/// stored templates, e.g. a zone with a count of 3 is skipped and a count of 0 is
		/// requested.
		/// </summary>
		public async Task DownloadTemplatesByZone()
		{
			List<DO_Zone> zonesList = await DAO_Zone.GetAllZones();

			foreach(DO_Zone zone in zonesList)
			{
				// Body built by concatenation: zone "Z1" gives {"ZoneUid":"Z1"}.
				string jsonToSend = "{\"ZoneUid\":\"" + zone.ZoneUid + "\"}";

				if (await DAO_Template.GetCountTemplateByZoneUid(zone.ZoneUid) <= 0)
				{
					Console.WriteLine("Requesting templateszones for: " + zone.ZoneUid);

					BasicWebRequest<List<DO_TemplateZone>> templateZoneRequest = new BasicWebRequest<List<DO_TemplateZone>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesZones, jsonToSend, InsertDataAndDownloadTemplateData, null);
					// The reply list is handed to InsertDataAndDownloadTemplateData, which starts
					// the rest of the download chain.
					await RequestManager.Instance.CreateRequest(templateZoneRequest);
				}
			}
		}
		/// <summary>
		/// Single-zone variant; it skips the local template count check, so it requests even when
		/// the zone already has templates stored.
		/// </summary>
		public async Task DownloadTemplatesByZone(string zoneUid)
		{
			string jsonToSend = "{\"ZoneUid\":\"" + zoneUid + "\"}";

			BasicWebRequest<List<DO_TemplateZone>> templateZoneRequest = new BasicWebRequest<List<DO_TemplateZone>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplatesZones, jsonToSend, InsertDataAndDownloadTemplateData, null);
			await RequestManager.Instance.CreateRequest(templateZoneRequest);
		}

		/// <summary>
		/// Callback for template-zone links; an empty list inserts nothing and queues no follow-up
		/// requests, which ends the chain for that zone.
		/// </summary>
		private async Task InsertDataAndDownloadTemplateData(IWebRequestData requestExecuted, List<DO_TemplateZone> requestResult)
		{
			if (requestResult.Count() > 0)
			{
				await InsertData(requestExecuted, requestResult);

				// Template UIDs T1 and T2 give {"TemplateUid":["T1","T2"]}; repeated UIDs are kept
				// as they are.
				string json = "{\"TemplateUid\":[\"" + string.Join("\",\"", requestResult.Select(x => x.TemplateUid)) + "\"]}";
				BasicWebRequest<List<DO_Template>> templateRequest = new BasicWebRequest<List<DO_Template>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplates, json, InsertData, OnFail);
				// Both item lists go to InsertDataAndDownloadItems, and the overload is picked by
				// the list's element type.
				BasicWebRequest<List<DO_TemplateItem>> templateItemRequest = new BasicWebRequest<List<DO_TemplateItem>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateItems, json, InsertDataAndDownloadItems, OnFail);
				BasicWebRequest<List<DO_TemplateHeaderItem>> templateHeaderItemRequest = new BasicWebRequest<List<DO_TemplateHeaderItem>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllTemplateHeadersItems, json, InsertDataAndDownloadItems, OnFail);

				// One ZoneUid per link, so a zone appears once for each of its templates.
				json = "{\"ZoneUid\":[\"" + string.Join("\",\"", requestResult.Select(x => x.ZoneUid)) + "\"]}";
				BasicWebRequest<List<DO_Report>> reportRequest = new BasicWebRequest<List<DO_Report>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActions, json, InsertData, OnFail);
				// Report items and report binaries send an empty body rather than a UID filter.
				WebRequestAction<List<DO_ReportItem>> reportItemRequest = new WebRequestAction<List<DO_ReportItem>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionReportItems, "", InsertData, OnFail);
				// Names the report request as blocking this one; the same is done for report
				// binaries below.
				reportItemRequest.BlockingRequests = new List<string> { reportRequest.ID };
				WebRequestAction<List<DO_ReportBinary>> reportBinaryRequest = new WebRequestAction<List<DO_ReportBinary>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllActionsBinaries, "", InsertData, OnFail);
				reportBinaryRequest.BlockingRequests = new List<string> { reportRequest.ID };

				// Queue order is templates, header items, items, report binaries, report items,
				// then reports, so the two dependent requests are queued before the report request
				// they name.
				await RequestManager.Instance.CreateRequest(templateRequest);
				await RequestManager.Instance.CreateRequest(templateHeaderItemRequest);
				await RequestManager.Instance.CreateRequest(templateItemRequest);
				await RequestManager.Instance.CreateRequest(reportBinaryRequest);
				await RequestManager.Instance.CreateRequest(reportItemRequest);
				await RequestManager.Instance.CreateRequest(reportRequest);
			}
		}

		/// <summary>
		/// Shared failure handler: it only logs the error, URL and JSON, and it returns a completed
		/// task without retrying.
		/// </summary>
		private static Task OnFail(RequestErrorType requestErrorType, IWebRequestData requestExecuted, string errorGiven)
		{
			Console.WriteLine("ERROR : " + errorGiven + "\nURL : " + requestExecuted.URL + "\nJSON : " + requestExecuted.JSON);

			return Task.CompletedTask;
		}

		private async Task InsertDataReport<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult)
		{
			await DatabaseManager.InsertBulkAsync(DBName, requestResult);
		}

		/// <summary>
		/// Callback for template items: it stores them, then requests the items and their binary
		/// links filtered by the same ItemUid list.
		/// </summary>
		private async Task InsertDataAndDownloadItems(IWebRequestData requestExecuted, List<DO_TemplateItem> requestResult)
		{
			if (requestResult.Count() > 0)
			{
				await InsertData(requestExecuted, requestResult);

				string json = "{\"ItemUid\":[\"" + string.Join("\",\"", requestResult.Select(x => x.ItemUid)) + "\"]}";
				BasicWebRequest<List<DO_Item>> itemRequest = new BasicWebRequest<List<DO_Item>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItems, json, InsertData, OnFail);
				BasicWebRequest<List<DO_ItemBinary>> itemBinaryRequest = new BasicWebRequest<List<DO_ItemBinary>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemsBinaries, json, InsertDataAndDownloadBinary, OnFail);
				// The item-binary request names the item request as blocking it.
				itemBinaryRequest.BlockingRequests = new List<string> { itemRequest.ID };

				await RequestManager.Instance.CreateRequest(itemBinaryRequest);
				await RequestManager.Instance.CreateRequest(itemRequest);
			}
		}

		/// <summary>
		/// Callback for item-binary links: it stores them, then requests the binaries themselves
		/// from the library server configuration instead of the checklist one.
		/// </summary>
		private async Task InsertDataAndDownloadBinary(IWebRequestData requestExecuted, List<DO_ItemBinary> requestResult)
		{
			if (requestResult.Count() > 0)
			{
				await InsertData(requestExecuted, requestResult);

				// BinaryUids B1 and B2 give {"BinaryUid":["B1","B2"]}.
				string json = "{\"BinaryUid\":[\"" + string.Join("\",\"", requestResult.Select(x => x.BinaryUid)) + "\"]}";
				BasicWebRequest<List<DO_Binary>> binaryRequest = new BasicWebRequest<List<DO_Binary>>(ServerConfig_Library.Instance.HttpClient, HttpMethod.Get, ServerConfig_Library.Instance.GetCurrentServerUrl() + ServerConfig_Library.Instance.GetAllBinaries, json, InsertData, OnFail);

				await RequestManager.Instance.CreateRequest(binaryRequest);
			}
		}

		/// <summary>
		/// Header-item counterpart of the template-item callback, with the same two requests keyed
		/// by ItemUid.
		/// </summary>
		private async Task InsertDataAndDownloadItems(IWebRequestData requestExecuted, List<DO_TemplateHeaderItem> requestResult)
		{
			if (requestResult.Count() > 0)
			{
				await InsertData(requestExecuted, requestResult);

				string json = "{\"ItemUid\":[\"" + string.Join("\",\"", requestResult.Select(x => x.ItemUid)) + "\"]}";
				BasicWebRequest<List<DO_Item>> itemRequest = new BasicWebRequest<List<DO_Item>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItems, json, InsertData, OnFail);
				BasicWebRequest<List<DO_ItemBinary>> itemBinaryRequest = new BasicWebRequest<List<DO_ItemBinary>>(ServerConfig_Checklist.Instance.HttpClient, HttpMethod.Get, ServerConfig_Checklist.Instance.GetCurrentServerUrl() + ServerConfig_Checklist.Instance.GetAllItemsBinaries, json, InsertDataAndDownloadBinary, OnFail);
				itemBinaryRequest.BlockingRequests = new List<string> { itemRequest.ID };

				await RequestManager.Instance.CreateRequest(itemBinaryRequest);
				await RequestManager.Instance.CreateRequest(itemRequest);
			}
		}

		/// <summary>
		/// Common insert step for every callback: it logs the type and count, e.g. "Writing data
		/// for DO_Item with count: 4", then bulk-inserts the whole list into DBName.
		/// </summary>
		private async Task InsertData<T>(IWebRequestData requestExecuted, List<T> requestResult)
		{
			Console.WriteLine(string.Format("Writing data for {0} with count: {1}", typeof(T).Name, requestResult.Count));
			await DatabaseManager.InsertBulkAsync(DBName, requestResult);
		}

		#endregion
	}
}
