/*
 * Staged fluent interfaces let the compiler enforce the setup order, because each method returns
 * an interface that exposes only the calls allowed next. The top-level chain goes UsingDatabase,
 * WithMasterTypes, any AddMasterType calls, EndMasterConfig, WithSyncTypes, any AddSyncType calls,
 * EndSyncConfig, then Build. Each master or sync type is built by its own chain ending in Create,
 * and that result is passed to the matching Add call. A step is optional when the interface before
 * it inherits both that step and the interface that follows it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using weldeLix.Models.Requests;
using weldeLix.Tools;

namespace weldeLix.Services.Synchronization
{
  // DataSyncManager.ConfigureSync() steps
  public interface IConfigureDatabase { IConfigureMasters UsingDatabase(string db); }
  public interface IConfigureMasters { IMasterCollection WithMasterTypes(); }
  public interface IMasterCollection
  {
    /// <summary>
    /// Returns the same collection, so types can be added any number of times, zero included. The
    /// new() constraint appears here and not on the builder interfaces, so a config whose K lacks a
    /// parameterless constructor can be created but not added.
    /// </summary>
    IMasterCollection AddMasterType<T, K>(MasterTypeConfig<T, K> masterBuildRequest) where K : SyncWebRequest<T>, new();
    IConfigureSync EndMasterConfig();
  }
  public interface IConfigureSync { ISyncCollection WithSyncTypes(); }
  public interface ISyncCollection
  {
    ISyncCollection AddSyncType<T, K>(SyncTypeConfig<T, K> syncBuildRequest) where K : SyncWebRequest<T>, new();
    IConfigureEnd EndSyncConfig();
  }
  public interface IConfigureEnd { Task Build(); }

  // Sync type: HTTP client, URL, then in this order any of json, blocking types, max retry, OK function, and Create
  public interface ISyncConfig<T, K> : IUsingHTTPClientFunction<T, K> where K : SyncWebRequest<T> { }
  public interface IUsingHTTPClientFunction<T, K> where K : SyncWebRequest<T> { IAfterUsingHTTPClientFunction<T, K> UsingHTTPClientFunction(HttpClient httpClient); }
  public interface IAfterUsingHTTPClientFunction<T, K> : ICustomURL<T, K> where K : SyncWebRequest<T> { }
  public interface ICustomURL<T, K> where K : SyncWebRequest<T> { IAfterCustomURL<T, K> UsingCustomURL(string url); }
  /// <summary>
  /// Inheriting both the json step and what follows it makes UsingJsonFunction optional. After
  /// UsingCustomURL a caller may call it, or go straight to BlockedByTypes, WithMaxRetry,
  /// OnOkExecute or Create. Once a later step is taken, earlier ones are no longer on the returned
  /// type, so WithMaxRetry cannot be followed by BlockedByTypes.
  /// </summary>
  public interface IAfterCustomURL<T, K> : IUsingJsonFunction<T, K>, IAfterUsingJsonFunction<T, K> where K : SyncWebRequest<T> { }
  public interface IUsingJsonFunction<T, K> where K : SyncWebRequest<T> { IAfterUsingJsonFunction<T, K> UsingJsonFunction(Func<Task<string>> jsonGeneratingFunc); }
  public interface IAfterUsingJsonFunction<T, K> : IBlockedByTypes<T, K>, IAfterBlockingRequests<T, K> where K : SyncWebRequest<T> { }
  public interface IBlockedByTypes<T, K> where K : SyncWebRequest<T> { IAfterBlockingRequests<T, K> BlockedByTypes(params Type[] dependentOfTypes); }
  public interface IAfterBlockingRequests<T, K> : IMaxRetry<T, K>, IAfterMaxRetry<T, K> where K : SyncWebRequest<T> { }
  public interface IMaxRetry<T, K> where K : SyncWebRequest<T> { IAfterMaxRetry<T, K> WithMaxRetry(int maxretry); }
  public interface IAfterMaxRetry<T, K> : ICustomOKFunction<T, K>, IAfterCustomOKFunction<T, K> where K : SyncWebRequest<T> { }
  /// <summary>
  /// The callback gets the executed request and a JsonEnumerable&lt;T&gt;, which reads the items
  /// from its stream again on each enumeration.
  /// </summary>
  public interface ICustomOKFunction<T, K> where K : SyncWebRequest<T> { IAfterCustomOKFunction<T, K> OnOkExecute(OnDone<JsonEnumerable<T>> onDone); }
  public interface IAfterCustomOKFunction<T, K> where K : SyncWebRequest<T> { SyncTypeConfig<T, K> Create(); }

  // Master type: HTTP client, URL, then in this order any of json, blocking types, count phase (URL, json), max retry, OK function, and Create
  public interface IMasterConfig<T, K> : IMasterHTTPClientFunction<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterHTTPClientFunction<T, K> where K : SyncWebRequest<T> { IAfterMasterHTTPClientFunction<T, K> UsingMasterHTTPClientFunction(HttpClient httpClient); }
  public interface IAfterMasterHTTPClientFunction<T, K> : IMasterCustomURL<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterCustomURL<T, K> where K : SyncWebRequest<T> { IAfterMasterCustomURL<T, K> UsingMasterCustomURL(string url); }
  public interface IAfterMasterCustomURL<T, K> : IMasterJsonFunction<T, K>, IAfterMasterJsonFunction<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterJsonFunction<T, K> where K : SyncWebRequest<T> { IAfterMasterJsonFunction<T, K> UsingMasterJsonFunction(Func<Task<string>> jsonGeneratingFunc); }
  public interface IAfterMasterJsonFunction<T, K> : IMasterBlockedByTypes<T, K>, IAfterMasterBlockedByTypes<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterBlockedByTypes<T, K> where K : SyncWebRequest<T> { IAfterMasterBlockedByTypes<T, K> BlockedByTypes(params Type[] dependentOfTypes); }
  /// <summary>
  /// The count phase has three entries. WithCountPhase jumps straight to the max-retry step.
  /// UsingCountCustomURL opens an optional UsingCountCustomJson. Skipping both leaves WithMaxRetry,
  /// OnOkExecute or Create. A custom count json is reachable only after a custom count URL, and
  /// WithCountPhase cannot be combined with either.
  /// </summary>
  public interface IAfterMasterBlockedByTypes<T, K> : ICountPhase<T, K>, ICountCustomURL<T, K>, IAfterCountCustomJson<T, K> where K : SyncWebRequest<T> { }
  public interface ICountPhase<T, K> where K : SyncWebRequest<T> { IAfterCountCustomJson<T, K> WithCountPhase(); }
  public interface ICountCustomURL<T, K> where K : SyncWebRequest<T> { IAfterCountCustomURL<T, K> UsingCountCustomURL(string url); }
  public interface IAfterCountCustomURL<T, K> : ICountCustomJson<T, K>, IAfterCountCustomJson<T, K> where K : SyncWebRequest<T> { }
  public interface ICountCustomJson<T, K> where K : SyncWebRequest<T> { IAfterCountCustomJson<T, K> UsingCountCustomJson(Func<Task<string>> jsonGeneratingFunc); }
  public interface IAfterCountCustomJson<T, K> : IMasterMaxRetry<T, K>, IAfterMasterMaxRetry<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterMaxRetry<T, K> where K : SyncWebRequest<T> { IAfterMasterMaxRetry<T, K> WithMaxRetry(int maxretry); }
  public interface IAfterMasterMaxRetry<T, K> : IMasterCustomOKFunction<T, K>, IAfterMasterCustomOKFunction<T, K> where K : SyncWebRequest<T> { }
  public interface IMasterCustomOKFunction<T, K> where K : SyncWebRequest<T> { IAfterMasterCustomOKFunction<T, K> OnOkExecute(OnDone<JsonEnumerable<T>> onDone); }
  public interface IAfterMasterCustomOKFunction<T, K> where K : SyncWebRequest<T> { MasterTypeConfig<T, K> Create(); }
}
