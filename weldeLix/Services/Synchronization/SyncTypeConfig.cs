/*
 * Fluent builder for one sync data type T sent through request type K. It follows the
 * MasterTypeConfig pattern without a count phase: each step interface is implemented explicitly,
 * each step stores one setting in internal members and returns this, and constructing it with a
 * generic T is refused. The defaults are GET, MaxRetry -1, no blocking types and a JSON function
 * that returns an empty string.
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
  public class SyncTypeConfig<T, K> : ISyncConfig<T, K>,
                                      IUsingHTTPClientFunction<T, K>, IAfterUsingHTTPClientFunction<T, K>,
                                      ICustomURL<T, K>, IAfterUsingJsonFunction<T, K>,
                                      IBlockedByTypes<T, K>, IAfterBlockingRequests<T, K>,
                                      IMaxRetry<T, K>, IAfterMaxRetry<T, K>,
                                      ICustomOKFunction<T, K>, IAfterCustomOKFunction<T, K>,
                                      IAfterCustomURL<T, K>, IUsingJsonFunction<T, K>
    where K : SyncWebRequest<T>
  {
    internal HttpClient HttpClient;
    internal string URL { get; set; }
    internal OnDone<JsonEnumerable<T>> OnDone { get; set; }
    internal HttpMethod HttpMethod = HttpMethod.Get;
    /// <summary>
    /// Remains -1 unless WithMaxRetry stores another value; no range is checked.
    /// </summary>
    internal int MaxRetry { get; set; } = -1;
    internal List<Type> BlockingTypes { get; set; } = new List<Type>();
    internal Func<Task<string>> JsonGeneratingFunc { get; set; } = () => Task.FromResult("");

    internal SyncTypeConfig()
    {
      Type inspect = typeof(T);
      if (inspect.IsGenericType)
      {
        throw new NotSupportedException("Can not add a Generic Type (" + inspect.GetGenericTypeDefinition().Name + ") as type to download, use inner type (" + inspect.GetGenericArguments().FirstOrDefault().Name + ") instead!");
      }
    }

    IAfterUsingHTTPClientFunction<T, K> IUsingHTTPClientFunction<T, K>.UsingHTTPClientFunction(HttpClient httpClient)
    {
      this.HttpClient = httpClient;
      return this;
    }

    IAfterUsingJsonFunction<T, K> IUsingJsonFunction<T, K>.UsingJsonFunction(Func<Task<string>> jsonGeneratingFunc)
    {
      this.JsonGeneratingFunc = jsonGeneratingFunc ?? throw new NotSupportedException("Can not add null function to obtain request json for type " + typeof(T).Name);
      return this;
    }

    IAfterBlockingRequests<T, K> IBlockedByTypes<T, K>.BlockedByTypes(params Type[] dependentOfTypes)
    {
      if (dependentOfTypes == null)
      {
        throw new NotSupportedException("Can not add null blocking list on " + typeof(T).Name);
      }
      // Only a null array throws; with no arguments the params call gives an empty list, which
      // clears any earlier blocking types.
      this.BlockingTypes = dependentOfTypes.ToList() ?? new List<Type>();
      return this;
    }

    IAfterCustomURL<T, K> ICustomURL<T, K>.UsingCustomURL(string url)
    {
      if (string.IsNullOrWhiteSpace(url))
      {
        // Whitespace counts as empty, so "  " is rejected just like null.
        throw new NotSupportedException("Can not use null or empty URL on " + typeof(T).Name);
      }
      this.URL = url;
      return this;
    }

    IAfterMaxRetry<T, K> IMaxRetry<T, K>.WithMaxRetry(int maxretry)
    {
      this.MaxRetry = maxretry;
      return this;
    }

    IAfterCustomOKFunction<T, K> ICustomOKFunction<T, K>.OnOkExecute(OnDone<JsonEnumerable<T>> onDone)
    {
      if(onDone == null)
      {
        throw new NotSupportedException("Can not add null function to execute on " + typeof(T).Name + " OK");
      }
      this.OnDone = onDone;
      return this;
    }

    /// <summary>
    /// Unlike MasterTypeConfig, Create here is not public and is reached only through the
    /// IAfterCustomOKFunction interface.
    /// </summary>
    SyncTypeConfig<T, K> IAfterCustomOKFunction<T, K>.Create()
    {
      return this;
    }
  }
}
