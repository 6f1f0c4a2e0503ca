// Stand-in for Xamarin.Essentials.Browser: there is no browser on this machine; it records the pages the
// app asked to open (a test or driver reads Opened).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static List<string> Opened { get; } = new List<string>();

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            lock (Opened) Opened.Add(uri);
            return Task.FromResult(Uri.IsWellFormedUriString(uri, UriKind.Absolute));
        }
    }
}
