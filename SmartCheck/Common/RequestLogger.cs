/*
 * HTTP handler that writes each request's method and URI to the console and passes the request to
 * an inner HttpClientHandler. It then writes the response status code with the same method and
 * URI.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SmartCheck.Common
{
    /* Manejador de los HttpClient de los ServerConfig: escribe cada peticion y su respuesta */
    public class RequestLogger : DelegatingHandler
    {
        public RequestLogger() : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Console.WriteLine($"Request: {request.Method} {request.RequestUri}");
            // A request that throws is logged once, with no response line.
            var response = await base.SendAsync(request, cancellationToken);
            Console.WriteLine($"Response: {(int)response.StatusCode} {request.Method} {request.RequestUri}");
            return response;
        }
    }
}
