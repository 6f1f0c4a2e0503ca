/*
 * Sample types and a sample DataSyncManager setup showing the fluent order: database name, master
 * types, then sync types, each list closed by its End call before Build. It also holds console
 * handlers with the OK and error callback shapes, a fixed JSON body function and small dictionary
 * snippets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using weldeLix.Models.Requests;
using weldeLix.Services.WebRequests;
using weldeLix.Tools;
using Newtonsoft.Json;

namespace weldeLix.Services.Synchronization
{
  public class TypeNotFoundException : Exception
  {
    public TypeNotFoundException(string message) : base(message)
    {
    }
  } 

  internal class tryout
  {
    public tryout()
    {
    }
  }
  internal class tryout2 : tryout
  {
    public tryout2()
    {
    }
  }

  internal class ExampleWebRequest : SyncWebRequest<tryout2>
  {
    public ExampleWebRequest():base()
    {

    }
  }

  internal class X
  { 
    public void SyncConfigExample()
    {
      // Each AddMasterType or AddSyncType receives a finished config from Create; the second
      // generic argument is the SyncWebRequest subtype bound to the data type.
      DataSyncManager.ConfigureSync()
        .UsingDatabase("databaseName")
        .WithMasterTypes()
          .AddMasterType<tryout2, ExampleWebRequest>(DataSyncManager.ConfigCustomMasterType<tryout2, ExampleWebRequest>()
            .UsingMasterHTTPClientFunction(new HttpClient())
            .UsingMasterCustomURL("")
            .UsingMasterJsonFunction(JsonFunc)
            .UsingCountCustomURL("")
            .WithMaxRetry(3)
            .Create())
        .EndMasterConfig()
        .WithSyncTypes()
          .AddSyncType<int,SyncWebRequest<int>>(DataSyncManager.ConfigSyncType<int>()
            .UsingHTTPClientFunction(new HttpClient())
            .UsingCustomURL("")
            .BlockedByTypes()
            .WithMaxRetry(12)
            .Create())
        .EndSyncConfig()
        .Build();

    }

    private Task F(IWebRequestData requestExecuted, JsonEnumerable<tryout2> requestResult)
    {

      return Task.CompletedTask;
    }
    private Task<string> JsonFunc()
    {

      // Passed as the master JSON function: a Func<Task<string>> that returns an already completed
      // task holding a fixed body.
      return Task.FromResult("{\"user\":\"a\"}");
    }

    public void RequestExample()
    {
    
    }

    /// <summary>
    /// Prints the request ID and the raw result string between star lines.
    /// </summary>
    public Task OnUnitTestRequestOK(IWebRequestData requestExecuted, string requestResult)
    {
      Console.WriteLine("\n************ " + requestExecuted.ID + " OK -> " + requestResult + " ************");

      return Task.CompletedTask;
    }

    public Task OnUnitTestRequestError(RequestErrorType requestErrorType, IWebRequestData requestExecuted,
      string errorGiven)
    {
      Console.WriteLine("\n************ " + requestExecuted.ID + " ERROR -> " + requestErrorType + " ************" + "\n" +
                         "************ " + errorGiven + " ************");
      return Task.CompletedTask;
    }

    public void PruebaCreacion()
    {
      // d1 keeps "a" because it stored the string that value held when d1 was built; reassigning
      // value afterwards only affects d2, which holds "b".
      var value = "a";
      var d1 = new Dictionary<string, string>() { { "key", value } };
      value = "b";
      var d2 = new Dictionary<string, string>() { { "key", value } };
    }

    public Dictionary<string, string> LlamaloX()
    {
      return new Dictionary<string, string>() { { "key", "value" } };
    }
  }

}
