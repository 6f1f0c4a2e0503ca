/*
 * Holds an error body returned by the server, nested under Error, and formats it as text for logs
 * or messages.
 */
using Xamarin.Forms;

namespace weldeLix.Services.WebRequests
{
    public class ServerErrorPackageEmbeded
    {
        public string error { get; set; }
        public string title { get; set; }
        public string status { get; set; }
        public string detail { get; set; }

        public string Origin { get; set; }

        /// <summary>
        /// Labels error as Code, title as File, status as Line and detail as Message; Origin is
        /// left out.
        /// </summary>
        public override string ToString() => $"[ServerErrorInternal: Code={error}, File={title}, Line={status}, Message={detail}]";
    }

    public class ServerErrorPackage
    {
        public ServerErrorPackageEmbeded Error { get; set; }
        /// <summary>
        /// Yields an empty string when Error is null.
        /// </summary>
        public override string ToString() => $"{Error}";
    }
}
