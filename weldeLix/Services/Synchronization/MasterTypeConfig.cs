/*
 * Fluent builder for one master data type T downloaded through the request type K. The class
 * explicitly implements every step interface, so each setter is reachable only through the
 * interface the previous step returned, and each returns this. The collected settings stay in
 * internal members with defaults (GET, MaxRetry -1, no blocking types, empty JSON), and Create
 * returns the same instance. An optional count phase adds its own URL and JSON function.
 */
using weldeLix.Models.Requests;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace weldeLix.Services.Synchronization
{
  public class MasterTypeConfig<T, K> : IMasterConfig<T, K>,
                                        IMasterHTTPClientFunction<T, K>, IAfterMasterHTTPClientFunction<T, K>,
                                        IMasterCustomURL<T, K>, IAfterMasterCustomURL<T, K>,
                                        IMasterJsonFunction<T, K>, IAfterMasterJsonFunction<T, K>,
                                        IMasterBlockedByTypes<T, K>, IAfterMasterBlockedByTypes<T, K>,
                                        ICountPhase<T, K>, ICountCustomJson<T, K>, IAfterCountCustomJson<T, K>,
                                        ICountCustomURL<T, K>, IAfterCountCustomURL<T, K>,
                                        IMasterMaxRetry<T, K>, IAfterMasterMaxRetry<T, K>,
                                        IMasterCustomOKFunction<T, K>, IAfterMasterCustomOKFunction<T, K>
    where K : SyncWebRequest<T>
  {
    internal HttpClient HttpClient;
    internal string URL { get; set; }
    internal OnDone<JsonEnumerable<T>> OnDone { get; set; }
    internal HttpMethod HttpMethod = HttpMethod.Get;
    /// <summary>
    /// Stays -1 unless WithMaxRetry is called; that method stores any integer without checks.
    /// </summary>
    internal int MaxRetry { get; set; } = -1;
    internal List<Type> BlockingTypes { get; set; } = new List<Type>();
    internal Func<Task<string>> JsonGeneratingFunc { get; set; } = () => Task.FromResult("");
    internal bool HasCountPhase { get; set; }
    internal string CountURL { get; set; }
    internal Func<Task<string>> CountJsonGeneratingFunc { get; set; } = () => Task.FromResult("");

    internal MasterTypeConfig()
    {
      // T must not be generic: for T = List<Foo> this throws, naming "List`1" and telling the
      // caller to use "Foo".
      Type inspect = typeof(T);
      if (inspect.IsGenericType)
      {
        throw new NotSupportedException("Can not add a Generic Type (" + inspect.GetGenericTypeDefinition().Name + ") as type to download, use inner type (" + inspect.GetGenericArguments().FirstOrDefault().Name + ") instead!");
      }
    }
    IAfterMasterHTTPClientFunction<T, K> IMasterHTTPClientFunction<T, K>.UsingMasterHTTPClientFunction(HttpClient httpClient)
    {
      this.HttpClient = httpClient;
      return this;
    }
    IAfterMasterCustomURL<T, K> IMasterCustomURL<T, K>.UsingMasterCustomURL(string url)
    {
      if (string.IsNullOrWhiteSpace(url))
      {
        throw new NotSupportedException("Can not use null or empty URL on " + typeof(T).Name);
      }
      this.URL = url;
      return this;
    }
    IAfterMasterJsonFunction<T, K> IMasterJsonFunction<T, K>.UsingMasterJsonFunction(Func<Task<string>> jsonGeneratingFunc)
    {
      this.JsonGeneratingFunc = jsonGeneratingFunc ?? throw new NotSupportedException("Can not add null function to obtain request json for type " + typeof(T).Name);
      return this;
    }

    IAfterMasterBlockedByTypes<T, K> IMasterBlockedByTypes<T, K>.BlockedByTypes(params Type[] dependentOfTypes)
    {
      if (dependentOfTypes == null)
      {
        throw new NotSupportedException("Can not add null blocking list on " + typeof(T).Name);
      }
      // Because the parameter is params, calling with no arguments gives an empty list; only an
      // explicit null array is rejected.
      this.BlockingTypes = dependentOfTypes.ToList() ?? new List<Type>();
      return this;
    }

    IAfterCountCustomJson<T, K> ICountPhase<T, K>.WithCountPhase()
    {
      this.HasCountPhase = true;
      // Copies whatever URL is set at the moment of the call, so calling this before
      // UsingMasterCustomURL leaves CountURL null.
      this.CountURL = this.URL;
      return this;
    }

    IAfterCountCustomURL<T, K> ICountCustomURL<T, K>.UsingCountCustomURL(string url)
    {
      if (string.IsNullOrWhiteSpace(url))
      {
        throw new NotSupportedException("Can not use null or empty URL on " + typeof(T).Name);
      }
      // A custom count URL turns the count phase on by itself, with no need for WithCountPhase.
      this.HasCountPhase = true;
      this.CountURL = url;
      return this;
    }

    IAfterCountCustomJson<T, K> ICountCustomJson<T, K>.UsingCountCustomJson(Func<Task<string>> jsonGeneratingFunc)
    {
      this.CountJsonGeneratingFunc = jsonGeneratingFunc ?? throw new NotSupportedException("Can not add null function to obtain count request json for type " + typeof(T).Name);
      return this;
    }

    IAfterMasterMaxRetry<T, K> IMasterMaxRetry<T, K>.WithMaxRetry(int maxretry)
    {
      this.MaxRetry = maxretry;
      return this;
    }

    IAfterMasterCustomOKFunction<T, K> IMasterCustomOKFunction<T, K>.OnOkExecute(OnDone<JsonEnumerable<T>> onDone)
    {
      this.OnDone = onDone ?? throw new NotSupportedException("Can not add null function to execute on " + typeof(T).Name + " OK");
      return this;
    }

    /// <summary>
    /// Public and returns this, so the caller gets the concrete config with all the values set by
    /// the earlier steps.
    /// </summary>
    public MasterTypeConfig<T, K> Create()
    {
      return this;
    }
  }
}
