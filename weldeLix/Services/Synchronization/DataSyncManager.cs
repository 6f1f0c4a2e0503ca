/*
 * Runs one shared object that downloads server data into a local SQLite database through two
 * processes. The first is a one-shot master download, which can be preceded by count requests; the
 * second is a sync that can be repeated, by hand or by a one-shot timer. Setup is a fluent chain
 * that must go ConfigureSync, UsingDatabase, master types, sync types, then Build, and each added
 * type becomes a request template that carries the IDs of the requests it waits on. Starting a
 * process clones every template into RequestManager and sets a counter to the number queued. Each
 * success handler stores data and decrements that counter under a semaphore; at zero it saves the
 * last-update row, raises the end event and, for sync, frees the run lock and reschedules the
 * timer. Failed requests are retried up to a limit, then parked per type until the caller retries
 * or abandons them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using weldeLix.Controls;
using weldeLix.Models.Requests;
using weldeLix.Services.DatabaseConnection;
using weldeLix.Services.InternetConnection;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Timer = System.Timers.Timer;

namespace weldeLix.Services.Synchronization
{
	/// <summary>
	/// The class implements every step interface of the setup chain itself. Each step returns this
	/// same instance typed as the next interface, so the compiler only offers the calls allowed at
	/// that point of the chain.
	/// </summary>
	public class DataSyncManager : PropertyNotifier, IConfigureDatabase, IConfigureMasters, IConfigureSync, IConfigureEnd, IMasterCollection, ISyncCollection, IDisposable
	{
		/// <summary>
		/// These two flags guard ConfigureSync: underConfiguration is set when a chain opens, and
		/// it is cleared, together with setting configured, only at the end of a successful Build.
		/// </summary>
		private bool configured;
		private bool underConfiguration;

		#region Variables

		/// <summary>
		/// The single shared instance. The private constructor runs on first use of the class and
		/// subscribes to connection changes at that moment.
		/// </summary>
		public static DataSyncManager Instance { get; } = new DataSyncManager();

		public const string SYNCMETHOD = "/sync";
		public const string GETMETHOD = "/get";
		public const string COUNTMETHOD = "/count";
		/// <summary>
		/// These are the primary keys of the SyncUpdateSavePoints rows that Build loads or creates,
		/// one row per process.
		/// </summary>
		public const string MASTERKEY = "masters";
		public const string NORMALSYNCKEY = "normal";
		public const string PRIORITYSYNCKEY = "priority";

		/// <summary>
		/// Backing subjects for the public properties, which expose them typed only as IObservable.
		/// </summary>
		private readonly Subject<(Type, int)> onDownloaded;
		private readonly Subject<(Type, object)> onInserted;
		private readonly Subject<SyncProcess> onProcessEnded;
		private readonly Subject<SyncProcess> onProcessStarted;
		private readonly Subject<(SyncProcess, RequestErrorType, IWebRequestData, string)> onRequestError;
		private readonly Subject<(SyncProcess, Type, int)> onTypeRetriesFailed;
		/// <summary>
		/// Holds the last connection state seen. OnConnectionChangedEvent compares against it to
		/// spot an off-to-on change, and StartMasterDownload also reads it.
		/// </summary>
		private bool currentlyConnected;
		private string databaseName;

		/// <summary>
		/// Maps each registered master type to the GUID used as its request ID. AddMasterType looks
		/// up earlier entries here to turn blocking types into IDs, so a blocker must be registered
		/// before any type it blocks.
		/// </summary>
		private readonly ConcurrentDictionary<Type, string> masterTypes;

		/// <summary>
		/// Request template per master type, paired with the function that builds the request body
		/// on each run.
		/// </summary>
		private readonly ConcurrentDictionary<Type,
			(IWebRequestData data,
				Func<Task<string>> jsonGeneratingFunc)> masterWebRequestList;

		/// <summary>
		/// Count requests built for master types that have a count phase. They are queued together
		/// with the master templates and are included in mastersRequestsLeft.
		/// </summary>
		private readonly List<(IWebRequestData data, Func<Task<string>> jsonGeneratingFunc)> countWebRequestList;
		/// <summary>
		/// Requests that used up their retries, keyed by type, held until RetryFailedMasterType or
		/// DontRetryFailedMasterType removes them. Count failures are also stored here, under their
		/// master type.
		/// </summary>
		private readonly ConcurrentDictionary<Type, IWebRequestData> failedMasterWebRequests;
		/// <summary>
		/// Requests of the current master run that have not finished yet. It is set to the number
		/// queued and decremented under checkMastersSemaphore, and the run ends when it reaches
		/// zero.
		/// </summary>
		private int mastersRequestsLeft;
		private readonly SemaphoreSlim checkMastersSemaphore = new SemaphoreSlim(1);
		/// <summary>
		/// Savepoint row for masters, loaded or created by Build. It is null before that, so
		/// MastersLastUpdate needs Build to have completed.
		/// </summary>
		private SyncUpdateSavePoints masterLastUpdate;

		/// <summary>
		/// Value is in milliseconds. The 10000 default is already in place when the constructor
		/// creates syncTimer, because property initializers run before the constructor body.
		/// </summary>
		public int SyncInterval { get; set; } = 10000;
		public int PrioritySyncInterval { get; set; } = 5000;

		#region MasterVariables

		/// <summary>
		/// Setting it raises PropertyChanged. CheckMastersEnded sets it to the local time and then
		/// saves the row.
		/// </summary>
		public DateTime? MastersLastUpdate
		{
			get => masterLastUpdate.LastUpdate;
			set
			{
				masterLastUpdate.LastUpdate = value;
				OnPropertyChanged();
			}
		}

		public SyncProcessStatus MasterSyncStatus { get; private set; }
		private readonly Subject<(Type, int)> onCountExecuted;

		public IObservable<(Type, int)> OnCountExecuted => onCountExecuted;

		#endregion

		private readonly ConcurrentDictionary<Type, string> syncTypes;

		private readonly ConcurrentDictionary<Type,
			(IWebRequestData data, Func<Task<string>> jsonGeneratingFunc)> syncWebRequestList;

		private readonly ConcurrentDictionary<Type, IWebRequestData> failedSyncWebRequests;
		/// <summary>
		/// One-shot timer (AutoReset is false): each Elapsed starts a single sync, and
		/// CheckSyncEnded restarts the timer after that sync ends, so the interval counts from the
		/// end of one sync to the start of the next.
		/// </summary>
		private readonly Timer syncTimer;
		/// <summary>
		/// Requests of the current sync run not yet finished. It is set by ExecuteSync and
		/// decremented under checkSyncSemaphore.
		/// </summary>
		private int syncRequestsLeft;
		private SyncUpdateSavePoints syncLastUpdate;
		/// <summary>
		/// Set once the CheckForDeadSync loop has started, so StartAutomaticSync and
		/// StartManualSync each launch the loop only once. Nothing in this class sets it back to
		/// false.
		/// </summary>
		private bool checkForDead;
		private readonly SemaphoreSlim checkSyncSemaphore = new SemaphoreSlim(1);

		public DateTime? SyncLastUpdate
		{
			get => syncLastUpdate.LastUpdate;
			set
			{
				syncLastUpdate.LastUpdate = value;
				OnPropertyChanged();
			}
		}

		public SyncProcessStatus SyncStatus { get; private set; }
		public bool AutomaticUpdate { get; private set; }

		#region General

		/// <summary>
		/// Llamado cada vez que se descarga de la red y se insertan datos de un tipo de dato en la base de datos local
		/// </summary>
		public IObservable<(Type, int)> OnTypeDownloaded => onDownloaded;

		/// <summary>
		/// Llamado cada vez que se insertan datos de un tipo de dato en la base de datos local
		/// </summary>
		public IObservable<(Type, object)> OnDataInserted => onInserted;

		/// <summary>
		/// Llamado cada vez que un proceso de descarga termina
		/// </summary>
		public IObservable<SyncProcess> OnDownloadProcessEnded => onProcessEnded;

		/// <summary>
		/// Llamado cada vez que un proceso de descarga comienza
		/// </summary>
		public IObservable<SyncProcess> OnDownloadProcessStarted => onProcessStarted;

		/// <summary>
		/// Raised on every failed attempt, including attempts that are retried afterwards.
		/// </summary>
		public IObservable<
				(SyncProcess syncProcess, RequestErrorType requestErrorType, IWebRequestData requestExecuted,
				string errorGiven)>
			OnRequestError => onRequestError;

		/// <summary>
		/// Llamado cuando un tipo a terminado de descargar sus datos con todos los intentos (por timeout) realizados
		/// </summary>
		public IObservable<(SyncProcess syncProcess, Type requestType, int tries)> OnTypeRetriesFailed =>
			onTypeRetriesFailed;

		private DataSyncManager()
		{
			masterTypes = new ConcurrentDictionary<Type, string>();
			syncTypes = new ConcurrentDictionary<Type, string>();
			syncLock = new SemaphoreSlim(1, 1);

			masterWebRequestList =
				new ConcurrentDictionary<Type, (IWebRequestData data, Func<Task<string>> jsonGeneratingFunc)>();

			syncWebRequestList =
				new ConcurrentDictionary<Type, (IWebRequestData data, Func<Task<string>> jsonGeneratingFunc)>();

			failedMasterWebRequests = new ConcurrentDictionary<Type, IWebRequestData>();
			failedSyncWebRequests = new ConcurrentDictionary<Type, IWebRequestData>();
			countWebRequestList = new List<(IWebRequestData data, Func<Task<string>> jsonGeneratingFunc)>();

			// Created stopped; StartAutomaticSync is what first starts it.
			syncTimer = new Timer(SyncInterval) { AutoReset = false, Enabled = false };
			syncTimer.Elapsed += SyncElapsed;
			syncTimer.Stop();

			onDownloaded = new Subject<(Type, int)>();
			onInserted = new Subject<(Type, object)>();

			onCountExecuted = new Subject<(Type, int)>();
			onProcessEnded = new Subject<SyncProcess>();
			onProcessStarted = new Subject<SyncProcess>();
			onRequestError = new Subject<(SyncProcess, RequestErrorType, IWebRequestData, string)>();
			onTypeRetriesFailed = new Subject<(SyncProcess, Type, int)>();

			syncRequestsLeft = 0;
			mastersRequestsLeft = 0;

			InternetConnectionManager.Instance.OnConnectionChangedEvent += OnConnectionChangedEvent;
			// Seeded from the current state so that the first change event has a value to compare
			// against.
			currentlyConnected = InternetConnectionManager.Instance.Connected;
		}

		/// <summary>
		/// Only a change from disconnected to connected restarts work, and only for a sync left in
		/// Waiting; a repeated "connected" event does nothing. On loss of connection, processes in
		/// Updating are marked Updating_Inet_Issues, and their queued requests are left as they
		/// are.
		/// </summary>
		private void OnConnectionChangedEvent(bool connected)
		{
			var lastConnected = currentlyConnected;
			currentlyConnected = connected;
			if (lastConnected != connected && connected)
			{
				ThrowWaitingProcesses().SafeFireAndForget();
			}
			else if (!connected)
			{
				if (SyncStatus == SyncProcessStatus.Updating)
					SyncStatus = SyncProcessStatus.Updating_Inet_Issues;
				if (MasterSyncStatus == SyncProcessStatus.Updating)
					MasterSyncStatus = SyncProcessStatus.Updating_Inet_Issues;
			}
		}

		/// <summary>
		/// Master downloads are not resumed here, because StartMasterDownload refuses to run while
		/// offline and never sets Waiting.
		/// </summary>
		private Task ThrowWaitingProcesses()
		{
			if (SyncStatus == SyncProcessStatus.Waiting)
				return ExecuteSync();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Inserts the batch with or without per-item OnDataInserted events, reports the inserted
		/// count through OnTypeDownloaded, then disposes the batch. If the insert throws, neither
		/// the event nor the dispose happens.
		/// </summary>
		private async Task InsertData<T>(JsonEnumerable<T> dataToInsert, bool throwObservableEvents)
		{
			int size;
			if (throwObservableEvents)
			{
				size = await DatabaseManager.InsertBulkAsyncObservable(databaseName, dataToInsert, onInserted)
					.ConfigureAwait(false);
			}
			else
			{
				size = await DatabaseManager.InsertBulkAsync(databaseName, dataToInsert).ConfigureAwait(false);
			}

			onDownloaded.OnNext((typeof(T), size));

			dataToInsert.Dispose();
		}

		/// <summary>
		/// SQLite table with one last-update timestamp per process key; SyncType is the primary
		/// key.
		/// </summary>
		public class SyncUpdateSavePoints
		{
			[SQLite.PrimaryKey]
			public string SyncType { get; set; }

			public DateTime? LastUpdate { get; set; }
		}

		#region Disposing

		public void Dispose()
		{
			onCountExecuted.Dispose();
			onDownloaded.Dispose();
			onInserted.Dispose();
			onProcessEnded.Dispose();
			onProcessStarted.Dispose();
			onRequestError.Dispose();

			syncTimer.Stop();
			syncTimer.Dispose();
			syncLock.Dispose();
		}

		#endregion


		public enum TypeStatus
		{
			Sending,
			OK,
			Blocked,
			MaxRetriesFailed,
			Cancelled
		}

		public enum SyncProcess
		{
			Counts,
			Masters,
			Sync
		}

		/// <summary>
		/// The extra names are aliases with the same underlying values, so NoInternetConnection and
		/// InternetConnectionError both equal NotConnected.
		/// </summary>
		public enum SyncError
		{
			None,
			NotConnected,
			AlreadyRunning,
			AutomaticEnabled,
			// Names the SmartCheck app uses
			NoError = None,
			NoInternetConnection = NotConnected,
			InternetConnectionError = NotConnected
		}

		public enum SyncProcessStatus
		{
			Idle,
			Waiting,
			Inet_Off,
			Updating,
			Updating_Inet_Issues
		}

		/// <summary>
		/// Paging body serialized as last_date, page and page_size. A new instance asks for page 1
		/// with 5000 items.
		/// </summary>
		public class SyncJsonFormat
		{
			[JsonProperty("last_date")] public string Date { get; set; }
			[JsonProperty("page")] public int Page { get; set; } = 1;
			[JsonProperty("page_size")] public int PageSize { get; set; } = 5000;
		}

		#endregion
		#endregion

		#region Methods

		/// <summary>
		/// Builds a sync type config that uses the plain SyncWebRequest&lt;T&gt;; the result is
		/// what AddSyncType receives.
		/// </summary>
		public static ISyncConfig<T, SyncWebRequest<T>> ConfigSyncType<T>() =>
			new SyncTypeConfig<T, SyncWebRequest<T>>();

		/// <summary>
		/// Crea una configuración de un tipo personalizado de descarga de datos especificando la forma como se guardaran los datos en local
		/// </summary>
		public static ISyncConfig<T, K> ConfigCustomSyncType<T, K>() where K : SyncWebRequest<T> =>
			new SyncTypeConfig<T, K>();

		/// <summary>
		/// Crea una configuración de un tipo de descarga de datos maestros especificando el tipo de tabla en el que se guardaran estos
		/// </summary>
		public static IMasterConfig<T, SyncWebRequest<T>> ConfigMasterType<T>() =>
			new MasterTypeConfig<T, SyncWebRequest<T>>();

		/// <summary>
		/// Crea una configuración de un tipo personalizado de descarga de datos maestros especificando la tabla en el que se guardaran
		/// </summary>
		public static IMasterConfig<T, K> ConfigCustomMasterType<T, K>() where K : SyncWebRequest<T> =>
			new MasterTypeConfig<T, K>();


		/// <summary>
		/// Inicia la configuración del sincronizador, está devolverá un objeto con el que se configurará la base de datos que se usará para guardar los datos
		/// </summary>
		/// <returns>Un objeto IConfigureDatabase para continuar con la configuración del sincronizador</returns>
		public static IConfigureDatabase ConfigureSync()
		{
			// Throws if a chain is already open, including one whose Build threw, since only a
			// completed Build clears underConfiguration.
			if (Instance.underConfiguration)
			{
				throw new NotSupportedException("Can not start multiple configurations at once");
			}

			if (Instance.configured)
			{
				throw new NotSupportedException("Can not configure sync twice");
			}

			Instance.underConfiguration = true;
			return Instance;
		}

		//--- Database configuration

		IConfigureMasters IConfigureDatabase.UsingDatabase(string db)
		{
			// The name can be set only once; a second call throws, even with the same name.
			if (string.IsNullOrWhiteSpace(databaseName))
			{
				databaseName = db;
			}
			else
			{
				throw new NotSupportedException("Can not change database when you have already set it");
			}

			return this;
		}

		//--- Master Configuration

		IMasterCollection IConfigureMasters.WithMasterTypes()
		{
			return this;
		}

		IMasterCollection IMasterCollection.AddMasterType<T, K>(MasterTypeConfig<T, K> masterBuildRequest)
		{
			// This GUID becomes the request ID, and it is the value that later types look up when
			// they name this type as a blocker.
			var typeGuid = Guid.NewGuid().ToString();

			var currentType = typeof(T);

			// Generic types are refused. For example, List<Item> gives a message that names List`1
			// and suggests Item.
			if (currentType.IsGenericType)
			{
				throw new NotSupportedException("Can not add a Generic Type (" +
				                                currentType.GetGenericTypeDefinition().Name +
				                                ") as type to download, use inner type (" +
				                                currentType.GetGenericArguments().FirstOrDefault()?.Name +
				                                ") instead!");
			}

			var buildRequest = new K
			{
				URL = masterBuildRequest.URL,
				ID = typeGuid,
				BlockingRequests = new List<string>(),
				HttpClient = masterBuildRequest.HttpClient,
				HttpMethod = masterBuildRequest.HttpMethod
			};

			// Blockers are resolved against types already registered. This type is added only
			// after the loop, so naming itself reaches the self-block branch, unless the type was
			// registered earlier, in which case its old GUID is found and the duplicate check
			// below throws.
			foreach (var blockingType in masterBuildRequest.BlockingTypes)
			{
				if (masterTypes.TryGetValue(blockingType, out var blockingGuid))
				{
					buildRequest.BlockingRequests.Add(blockingGuid);
				}
				else if (blockingType == currentType)
				{
					throw new NotSupportedException("Can not insert a self blocking master type ( " +
					                                currentType.Name + " ) as it will never execute");
				}
				else
				{
					throw new NotSupportedException("Can not insert a master type ( " + currentType.Name +
					                                " ) with a blocking type not added before ( Type not inserted " +
					                                blockingType.Name + " )");
				}
			}

			if (!masterTypes.TryAdd(currentType, typeGuid))
			{
				throw new NotSupportedException("Can not insert an already inserted master type ( " +
				                                currentType.Name + " )");
			}

			// A count phase builds a separate string request that inherits this type's blockers,
			// and that request's ID is added to this type's own blockers. Its body comes from
			// CountJsonGeneratingFunc, else JsonGeneratingFunc, else an empty string, and a
			// missing CountURL becomes "".
			if (masterBuildRequest.HasCountPhase)
			{
				var stringWebRequest = new StringWebRequest(masterBuildRequest.HttpClient,
					masterBuildRequest.HttpMethod,
					masterBuildRequest.CountURL ?? "", "")
				{
					OnOK = (requestExecuted, requestResult) => OnCountOK(currentType, requestResult),
					OnFailed = (requestErrorType, requestExecuted, errorGiven) =>
						OnCountError(requestErrorType, requestExecuted, currentType, errorGiven),
					ID = Guid.NewGuid().ToString(),
					BlockingRequests = new List<string>()
				};

				stringWebRequest.BlockingRequests.AddRange(buildRequest.BlockingRequests);

				buildRequest.BlockingRequests.Add(stringWebRequest.ID);

				countWebRequestList.Add((stringWebRequest,
					masterBuildRequest.CountJsonGeneratingFunc ?? masterBuildRequest.JsonGeneratingFunc ??
					DefaultMasterJson));
			}


			// A supplied OnDone replaces the default insert, and it is copied to a local so the
			// lambda captures only the delegate. Both paths then call CheckMastersEnded, so the
			// request counts toward ending the run.
			if (masterBuildRequest.OnDone != null)
			{
				var localDone = masterBuildRequest.OnDone;
				buildRequest.OnOK = (requestExecuted, requestResult) =>
					OnMasterDefinedOK(requestExecuted, requestResult, localDone);
			}
			else
			{
				buildRequest.OnOK = OnMasterUndefinedOK;
			}

			buildRequest.OnFailed = (requestErrorType, requestExecuted, errorGiven) =>
				OnMasterError(requestErrorType, requestExecuted, currentType, errorGiven);
			buildRequest.MaxRetry = masterBuildRequest.MaxRetry;
			// The TryAdd result can be ignored because a repeated type has already thrown at the
			// masterTypes check above.
			masterWebRequestList.TryAdd(currentType,
				(buildRequest, masterBuildRequest.JsonGeneratingFunc ?? DefaultMasterJson));

			return this;
		}

		IConfigureSync IMasterCollection.EndMasterConfig()
		{
			return this;
		}

		//--- Sync Configuration

		ISyncCollection IConfigureSync.WithSyncTypes()
		{
			return this;
		}

		/// <summary>
		/// Follows the same steps as AddMasterType, checked against syncTypes, but with no count
		/// phase.
		/// </summary>
		ISyncCollection ISyncCollection.AddSyncType<T, K>(SyncTypeConfig<T, K> syncBuildRequest)
		{
			var typeGuid = Guid.NewGuid().ToString();

			var currentType = typeof(T);

			if (currentType.IsGenericType)
			{
				throw new NotSupportedException("Can not add a Generic Type (" +
				                                currentType.GetGenericTypeDefinition().Name +
				                                ") as type to download, use inner type (" +
				                                currentType.GetGenericArguments().FirstOrDefault()?.Name +
				                                ") instead!");
			}

			var buildRequest = new K
			{
				URL = syncBuildRequest.URL,
				ID = typeGuid,
				BlockingRequests = new List<string>(),
				HttpClient = syncBuildRequest.HttpClient,
				HttpMethod = syncBuildRequest.HttpMethod
			};

			foreach (var blockingType in syncBuildRequest.BlockingTypes)
			{
				if (syncTypes.TryGetValue(blockingType, out var blockingGuid))
				{
					buildRequest.BlockingRequests.Add(blockingGuid);
				}
				else if (blockingType == currentType)
				{
					throw new NotSupportedException("Can not insert a self blocking sync type ( " +
					                                currentType.Name + " ) as it will never execute");
				}
				else
				{
					throw new NotSupportedException("Can not insert a sync type ( " + currentType.Name +
					                                " ) with a blocking type not added before ( Type not inserted " +
					                                blockingType.Name + " )");
				}
			}

			if (!syncTypes.TryAdd(currentType, typeGuid))
			{
				throw new NotSupportedException("Can not insert an already inserted sync type ( " + currentType.Name +
				                                " )");
			}


			// As with masters, a supplied OnDone replaces the default insert, and both paths end
			// in CheckSyncEnded.
			if (syncBuildRequest.OnDone != null)
			{
				var localDone = syncBuildRequest.OnDone;
				buildRequest.OnOK = (requestExecuted, requestResult) =>
					OnSyncDefinedOK(requestExecuted, requestResult, localDone);
			}
			else
			{
				buildRequest.OnOK = OnSyncUndefinedOK;
			}

			buildRequest.OnFailed = (requestErrorType, requestExecuted, errorGiven) =>
				OnSyncError(requestErrorType, requestExecuted, currentType, errorGiven);

			buildRequest.MaxRetry = syncBuildRequest.MaxRetry;

			syncWebRequestList.TryAdd(currentType,
				(buildRequest, syncBuildRequest.JsonGeneratingFunc ?? DefaultSyncJson));

			return this;
		}

		IConfigureEnd ISyncCollection.EndSyncConfig()
		{
			return this;
		}

		/// <summary>
		/// Finaliza la configuración de un tipo añadiéndolo a la configuración de la base de datos
		/// </summary>
		/// <returns>Una tarea donde espera a que el tipo sea añadido a la base de datos</returns>
		async Task IConfigureEnd.Build()
		{
			// Needs UsingDatabase to have set databaseName. The savepoint rows are inserted with a
			// null LastUpdate the first time and reused on later starts, and a table is created
			// for each registered type before the setup is marked done.
			var conn = DatabaseManager.GetDBConnection(databaseName);
			await conn.CreateTableAsync<SyncUpdateSavePoints>();

			masterLastUpdate = await conn.FindAsync<SyncUpdateSavePoints>(MASTERKEY);
			if (masterLastUpdate == null)
			{
				masterLastUpdate = new SyncUpdateSavePoints { SyncType = MASTERKEY, LastUpdate = null };
				await conn.InsertAsync(masterLastUpdate);
			}

			syncLastUpdate = await conn.FindAsync<SyncUpdateSavePoints>(NORMALSYNCKEY);
			if (syncLastUpdate == null)
			{
				syncLastUpdate = new SyncUpdateSavePoints { SyncType = NORMALSYNCKEY, LastUpdate = null };
				await conn.InsertAsync(syncLastUpdate);
			}

			foreach (var masterType in masterTypes)
			{
				await conn.CreateTableAsync(masterType.Key);
			}

			foreach (var syncType in syncTypes)
			{
				await conn.CreateTableAsync(syncType.Key);
			}

			Instance.configured = true;
			Instance.underConfiguration = false;
		}

		//--- End configuration

		/// <summary>
		/// Inicia la descarga de datos maestros, si la descarga ya se esta ejecutando o la conexión a internet no esta activa no se ejecutará
		/// </summary>
		/// <returns>El estado de ejecución de la tarea</returns>
		public async Task<SyncError> StartMasterDownload()
		{
			// Runs only from Idle while connected. Otherwise it reports AlreadyRunning if
			// connected and NotConnected if not, so Updating_Inet_Issues while offline gives
			// NotConnected. It returns once the requests are queued; OnDownloadProcessEnded marks
			// completion.
			if (MasterSyncStatus == SyncProcessStatus.Idle && currentlyConnected)
			{
				await ExecuteMasterDownload();
				return SyncError.None;
			}

			return currentlyConnected ? SyncError.AlreadyRunning : SyncError.NotConnected;
		}

		public List<Type> GetMasterTypes() => masterTypes.Keys.ToList();

		/// <summary>
		/// Empties every master table. The masters savepoint row is left unchanged.
		/// </summary>
		public async Task CleanMasterTables()
		{
			var dbconn = DatabaseManager.GetDBConnection(databaseName);

			foreach (var masterType in masterTypes)
			{
				await dbconn.DeleteAllAsync(await dbconn.GetMappingAsync(masterType.Key));
			}
		}

		/// <summary>
		/// Resubmits the parked request object itself. Its CurrentRetry was reset to 0 when it was
		/// parked, so it gets the full retry allowance again. An unknown type, or a type that is
		/// not parked, throws TypeNotFoundException.
		/// </summary>
		public async Task RetryFailedMasterType(Type masterType)
		{
			if (masterTypes.TryGetValue(masterType, out var masterTypeGuid))
			{
				if (failedMasterWebRequests.TryRemove(masterType, out var webRequest))
				{
					await RequestManager.Instance.CreateRequest(webRequest);
				}
				else
				{
					throw new TypeNotFoundException("Can not retry type if it did not failed during retry");
				}
			}
			else
			{
				throw new TypeNotFoundException("Type " + masterType.Name + " not found");
			}
		}

		/// <summary>
		/// Abandons the type. RemoveBlockedBy returns the queued requests that were waiting on it,
		/// and those are subtracted from the counter before CheckMastersEnded subtracts one more
		/// for the abandoned request. For example, 5 left with 2 waiting gives 5-2=3, then 2.
		/// </summary>
		public async Task DontRetryFailedMasterType(Type masterType)
		{
			if (masterTypes.TryGetValue(masterType, out var masterTypeGuid))
			{
				if (failedMasterWebRequests.TryRemove(masterType, out var webRequest))
				{
					var removed = await RequestManager.Instance.RemoveBlockedBy(webRequest.ID).ConfigureAwait(false);
					await checkMastersSemaphore.WaitAsync().ConfigureAwait(false);
					mastersRequestsLeft -= removed.Count;
					checkMastersSemaphore.Release();
					await CheckMastersEnded();
				}
				else
				{
					throw new TypeNotFoundException("Can not dont retry type if it did not failed during retry");
				}
			}
			else
			{
				throw new TypeNotFoundException("Type " + masterType.Name + " not found");
			}
		}

		//--- Masters methods

		private async Task ExecuteMasterDownload()
		{
			onProcessStarted?.OnNext(SyncProcess.Masters);

			MasterSyncStatus = SyncProcessStatus.Updating;


			// Count requests are joined to the masters and sorted by blocker count, most first,
			// and the counter covers both. For example, 3 master types, one of them with a count
			// phase, give 4.
			var webRequests = masterWebRequestList.Values.Concat(countWebRequestList)
				.OrderByDescending(x => x.Item1.BlockingRequests?.Count ?? 0).ToList();

			mastersRequestsLeft = webRequests.Count;

			foreach (var (webRequestData, _) in webRequests)
				await RequestManager.Instance.ForgetExecuted(webRequestData.ID);

			foreach (var (webRequestData, jsonGeneratorFunc) in webRequests)
			{
				// JSON is set on the result of Clone, not on the list entry, and the body
				// generator runs once per request per run.
				var unqueuedRequest = webRequestData.Clone();
				unqueuedRequest.JSON = await jsonGeneratorFunc.Invoke();
				await RequestManager.Instance.CreateRequest(unqueuedRequest);
			}
		}

		private Task<string> DefaultMasterJson()
		{
			return Task.FromResult("");
		}

		private async Task OnMasterDefinedOK<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult,
			OnDone<JsonEnumerable<T>> masterDefinedOK)
		{
			// If the handler throws, the exception is logged and rethrown before
			// CheckMastersEnded, so that request does not decrement mastersRequestsLeft.
			try
			{
				await masterDefinedOK(requestExecuted, requestResult).ConfigureAwait(false);
				await CheckMastersEnded();
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception on Master OK: " + e.Message);
				throw;
			}
		}

		private async Task OnMasterUndefinedOK<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult)
		{
			try
			{
				await InsertData(requestResult, false).ConfigureAwait(false);
				await CheckMastersEnded();
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception on Master OK: " + e.Message);
				throw;
			}
		}

		/// <summary>
		/// The decrement happens inside the semaphore, and only the call that brings the counter to
		/// exactly 0 finishes the run. For example, with 4 queued, the fourth success sets Idle,
		/// stamps and saves the time, and raises the Masters end event.
		/// </summary>
		private async Task CheckMastersEnded()
		{
			await checkMastersSemaphore.WaitAsync().ConfigureAwait(false);
			if (--mastersRequestsLeft == 0)
			{
				MasterSyncStatus = SyncProcessStatus.Idle;

				MastersLastUpdate = DateTime.Now;
				await DatabaseManager.InsertAsync(databaseName, masterLastUpdate).ConfigureAwait(false);

				onProcessEnded?.OnNext(SyncProcess.Masters);
			}

			checkMastersSemaphore.Release();
		}

		private async Task OnMasterError(RequestErrorType requestErrorType, IWebRequestData webRequestData,
			Type requestType, string errorGiven)
		{
			onRequestError?.OnNext((SyncProcess.Masters, requestErrorType, webRequestData, errorGiven));
			// Retry rule: CurrentRetry is compared and then incremented. With the default of 3,
			// failures at 0, 1 and 2 are resubmitted, and the failure at 3 parks the request with
			// CurrentRetry reset, giving four attempts in all. Requests that are not IRetryable
			// are parked at once and reported with 0 tries.
			if (webRequestData is IRetryable retryableRequest)
			{
				if (retryableRequest.CurrentRetry++ < MaxRetries(retryableRequest))
				{
					await RequestManager.Instance.CreateRequest(webRequestData).ConfigureAwait(false);
				}
				else
				{
					retryableRequest.CurrentRetry = 0;
					failedMasterWebRequests.TryAdd(requestType, webRequestData);

					onTypeRetriesFailed?.OnNext((SyncProcess.Masters, requestType, MaxRetries(retryableRequest)));
				}
			}
			else
			{
				failedMasterWebRequests.TryAdd(requestType, webRequestData);
				onTypeRetriesFailed?.OnNext((SyncProcess.Masters, requestType, 0));
			}
		}

		/// <summary>
		/// Uses the same retry rule as masters, but reports as Counts and parks the request under
		/// the master type in failedMasterWebRequests.
		/// </summary>
		private async Task OnCountError(RequestErrorType requestErrorType, IWebRequestData webRequestData,
			Type requestType, string errorGiven)
		{
			onRequestError?.OnNext((SyncProcess.Counts, requestErrorType, webRequestData, errorGiven));
			if (webRequestData is IRetryable retryableRequest)
			{
				if (retryableRequest.CurrentRetry++ < MaxRetries(retryableRequest))
				{
					await RequestManager.Instance.CreateRequest(webRequestData).ConfigureAwait(false);
				}
				else
				{
					retryableRequest.CurrentRetry = 0;
					failedMasterWebRequests.TryAdd(requestType, webRequestData);

					onTypeRetriesFailed?.OnNext((SyncProcess.Counts, requestType, MaxRetries(retryableRequest)));
				}
			}
			else
			{
				failedMasterWebRequests.TryAdd(requestType, webRequestData);
				onTypeRetriesFailed?.OnNext((SyncProcess.Counts, requestType, 0));
			}
		}

		private async Task OnCountOK(Type t, string count)
		{
			// Reads "total" case-insensitively as text. {"Total":"42"} and {"total":42} both give
			// 42, while a missing or non-numeric total gives 0; JSON that fails to parse throws
			// before any event is raised.
			var total = JObject.Parse(count).GetValue("total", StringComparison.OrdinalIgnoreCase)?.Value<string>();
			if (int.TryParse(total, out var intCount))
			{
				onCountExecuted.OnNext((t, intCount));
			}
			else
			{
				onCountExecuted.OnNext((t, 0));
			}

			await CheckMastersEnded();
		}

		/// <summary>
		/// Retries of a type that gave no max retry
		/// </summary>
		private const int DefaultMaxRetry = 3;

		/// <summary>
		/// A negative MaxRetry means the default of 3, and 0 means the first failure parks the
		/// request.
		/// </summary>
		private static int MaxRetries(IRetryable request) => request.MaxRetry < 0 ? DefaultMaxRetry : request.MaxRetry;

		//--- end Master methods

		public List<Type> GetSyncTypes() => syncTypes.Keys.ToList();

		/// <summary>
		/// Inicia el proceso automatico de descarga de datos con un intervalo especifico
		/// </summary>
		/// <param name="syncIntervalMillis">El intervalo del proceso de sincronización en milisegundos</param>
		public void StartAutomaticSync(int syncIntervalMillis)
		{
			// The interval is stored on every call but applied to the timer only when automatic
			// mode turns on. While already on, calling with 30000 keeps the current schedule, and
			// 30000 takes effect at the next reschedule in CheckSyncEnded.
			SyncInterval = syncIntervalMillis;

			if (AutomaticUpdate == false) //Previene que se acelere con múltiples llamados
			{
				AutomaticUpdate = true;
				syncTimer.Stop();
				syncTimer.Interval = SyncInterval;
				syncTimer.Start();

				if (!checkForDead)
				{
					checkForDead = true;
					CheckForDeadSync().SafeFireAndForget();
				}
			}
		}

		/// <summary>
		/// Para el proceso automatico de descarga de datos
		/// </summary>
		public void StopAutomaticSync()
		{
			// A sync already running still finishes, but CheckSyncEnded will not restart the timer
			// because AutomaticUpdate is false.
			if (AutomaticUpdate == true)
			{
				syncTimer.Stop();
				AutomaticUpdate = false;
			}
		}

		/// <summary>
		/// Ejecuta el proceso de sincronización y devuelve el resultado de la operación
		/// </summary>
		/// <returns>El estado de ejecución del proceso</returns>
		public async Task<SyncError> StartManualSync()
		{
			if (!checkForDead)
			{
				checkForDead = true;
				CheckForDeadSync().SafeFireAndForget();
			}

			// Any status other than Idle, including Waiting and Updating_Inet_Issues, returns
			// AlreadyRunning. Connectivity is then read directly from Xamarin.Essentials rather
			// than from currentlyConnected.
			if (SyncStatus != SyncProcessStatus.Idle)
			{
				return SyncError.AlreadyRunning;
			}

			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				return SyncError.NotConnected;
			}

			// Stopped so that it cannot fire during this run; CheckSyncEnded restarts it if
			// automatic mode is on.
			if (AutomaticUpdate)
			{
				syncTimer.Stop();
			}

			await ExecuteSync().ConfigureAwait(false);
			return SyncError.None;
		}

		/// <summary>
		/// Same as RetryFailedMasterType, but for sync types.
		/// </summary>
		public async Task RetryFailedSyncType(Type syncType)
		{
			if (syncTypes.TryGetValue(syncType, out var syncTypeGuid))
			{
				if (failedSyncWebRequests.TryRemove(syncType, out var webRequest))
				{
					await RequestManager.Instance.CreateRequest(webRequest);
				}
				else
				{
					throw new TypeNotFoundException("Can not retry type if it did not failed during retry");
				}
			}
			else
			{
				throw new TypeNotFoundException("Type " + syncType.Name + " not found");
			}
		}

		/// <summary>
		/// Same steps as DontRetryFailedMasterType, except that blocked requests are looked up by
		/// the type's registered GUID from syncTypes.
		/// </summary>
		public async Task DontRetryFailedSyncType(Type syncType)
		{
			if (syncTypes.TryGetValue(syncType, out var syncTypeGuid))
			{
				if (failedSyncWebRequests.TryRemove(syncType, out var webRequest))
				{
					var removed = await RequestManager.Instance.RemoveBlockedBy(syncTypeGuid).ConfigureAwait(false);
					await checkSyncSemaphore.WaitAsync().ConfigureAwait(false);
					syncRequestsLeft -= removed.Count;
					checkSyncSemaphore.Release();
					await CheckSyncEnded();
				}
				else
				{
					throw new TypeNotFoundException("Can not dont retry type if it did not failed during retry");
				}
			}
			else
			{
				throw new TypeNotFoundException("Type " + syncType.Name + " not found");
			}
		}

		private async Task OnSyncError(RequestErrorType requestErrorType, IWebRequestData webRequestData,
			Type requestType, string errorGiven)
		{
			onRequestError?.OnNext((SyncProcess.Sync, requestErrorType, webRequestData, errorGiven));
			if (webRequestData is IRetryable retryableRequest)
			{
				if (retryableRequest.CurrentRetry++ < MaxRetries(retryableRequest))
				{
					await RequestManager.Instance.CreateRequest(webRequestData).ConfigureAwait(false);
				}
				else
				{
					retryableRequest.CurrentRetry = 0;
					failedSyncWebRequests.TryAdd(requestType, webRequestData);

					onTypeRetriesFailed?.OnNext((SyncProcess.Sync, requestType, MaxRetries(retryableRequest)));
				}
			}
			else
			{
				failedSyncWebRequests.TryAdd(requestType, webRequestData);
				onTypeRetriesFailed?.OnNext((SyncProcess.Sync, requestType, 0));
			}
		}

		private Task<string> DefaultSyncJson()
		{
			return Task.FromResult("");
		}

		/// <summary>
		/// There is no catch here: if the handler throws, CheckSyncEnded is skipped for this
		/// request.
		/// </summary>
		private async Task OnSyncDefinedOK<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult,
			OnDone<JsonEnumerable<T>> syncDefinedOK)
		{
			await syncDefinedOK(requestExecuted, requestResult).ConfigureAwait(false);
			await CheckSyncEnded().ConfigureAwait(false);
		}

		/// <summary>
		/// Sync inserts pass true, so OnDataInserted fires for each item, unlike master inserts.
		/// </summary>
		private async Task OnSyncUndefinedOK<T>(IWebRequestData requestExecuted, JsonEnumerable<T> requestResult)
		{
			await InsertData(requestResult, true).ConfigureAwait(false);
			await CheckSyncEnded();
		}

		/// <summary>
		/// At zero, the run goes Idle, saves the time, raises the Sync end event, reschedules the
		/// timer in automatic mode and releases the syncLock that ExecuteSync took. That release
		/// happens only here.
		/// </summary>
		private async Task CheckSyncEnded()
		{
			await checkSyncSemaphore.WaitAsync().ConfigureAwait(false);
			if (--syncRequestsLeft == 0)
			{
				SyncStatus = SyncProcessStatus.Idle;

				SyncLastUpdate = DateTime.Now;

				await DatabaseManager.InsertAsync(databaseName, syncLastUpdate).ConfigureAwait(false);

				onProcessEnded?.OnNext(SyncProcess.Sync);

				if (AutomaticUpdate)
				{
					syncTimer.Stop();
					syncTimer.Interval = SyncInterval;
					syncTimer.Start();
				}

				syncLock.Release();
			}

			checkSyncSemaphore.Release();
		}

		/// <summary>
		/// Capacity one. ExecuteSync takes it and CheckSyncEnded releases it, so a timer or
		/// reconnect run that starts while another is in flight waits inside ExecuteSync until that
		/// run ends.
		/// </summary>
		private readonly SemaphoreSlim syncLock;

		private async Task ExecuteSync()
		{
			// When offline, the status becomes Waiting without taking the lock, and
			// OnConnectionChangedEvent runs the sync once the connection returns.
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				await syncLock.WaitAsync().ConfigureAwait(false);
				

				onProcessStarted?.OnNext(SyncProcess.Sync);

				SyncStatus = SyncProcessStatus.Updating;

				// Set to the number of templates. With none registered it starts at 0 and no
				// handler ever runs, so CheckForDeadSync is what ends that run.
				syncRequestsLeft = syncWebRequestList.Count;

				// This is a lazy query that both loops enumerate, so the sort by blocker count,
				// most first, runs twice.
				var webRequests =
					from x in syncWebRequestList
					orderby x.Value.data.BlockingRequests?.Count ?? 0 descending
					select x;

				foreach (var (webRequestData, _) in webRequests.Select(x => x.Value))
					await RequestManager.Instance.ForgetExecuted(webRequestData.ID).ConfigureAwait(false);

				foreach (var (webRequestData, jsonGeneratorFunc) in webRequests.Select(x => x.Value))
				{
					var unqueuedRequest = webRequestData.Clone();
					unqueuedRequest.JSON = await jsonGeneratorFunc.Invoke().ConfigureAwait(false);
					await RequestManager.Instance.CreateRequest(unqueuedRequest).ConfigureAwait(false);
				}
			}
			else
			{
				SyncStatus = SyncProcessStatus.Waiting;
			}
		}

		/// <summary>
		/// Every 5 seconds, an active run (Updating or Updating_Inet_Issues) whose counter is at or
		/// below zero gets its counter set to 1 and passed to CheckSyncEnded. That brings it to 0,
		/// so the run finishes, frees the lock and reschedules.
		/// </summary>
		private async Task CheckForDeadSync()
		{
			while (checkForDead)
			{
				await Task.Delay(5000).ConfigureAwait(false);
				if (SyncStatus != SyncProcessStatus.Idle && SyncStatus != SyncProcessStatus.Waiting &&
				    syncRequestsLeft <= 0)
				{
					syncRequestsLeft = 1;
					await CheckSyncEnded().ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Fire-and-forget, so the Elapsed handler returns right away while the sync runs on.
		/// </summary>
		private void SyncElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			ExecuteSync().SafeFireAndForget();
		}

		//--- end Sync methods

		#endregion
	}
}
