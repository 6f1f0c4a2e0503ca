/*
 * Hosts the Xamarin.Forms app on Android. OnCreate initialises the plugins, sets a strict-mode VM
 * policy on newer devices, registers a receiver that ends the process when the locale changes,
 * then loads App. Other code waits on PickImageTaskCompletionSource, which OnActivityResult
 * completes with a stream and path, or with null when the pick or capture is cancelled. Back
 * presses go to the popup library first.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Android.Content;
using System.Threading.Tasks;
using System.IO;
using Android.Provider;
using Android.Graphics;
using Android.Database;
using Rg.Plugins.Popup;
using System;
using Android.Runtime;

namespace SmartCheck.Droid
{
    /// <summary>
    /// Exported and enabled so system broadcasts reach it; any intent it receives stops the whole
    /// process with exit status 0, not just this activity.
    /// </summary>
    [Android.Content.BroadcastReceiverAttribute(Exported = true, Enabled = true)]
    public class CustomBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            Java.Lang.JavaSystem.Exit(0);
        }

    }
    [Activity(Label = "SmartCheck", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation |Android.Content.PM.ConfigChanges.ScreenLayout, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        CustomBroadcastReceiver myreceiver;
        IntentFilter intentfilter;
        /// <summary>
        /// Request codes matched in OnActivityResult: 1000 for the gallery pick and 1 for the
        /// camera capture.
        /// </summary>
        public static readonly int PickImageId = 1000;
        public static readonly int TakePhotoId = 1;
        /// <summary>
        /// Set in OnCreate to the most recently created activity, so other code can reach it to
        /// start picks and read the completion sources.
        /// </summary>
        public static MainActivity Instance { get; private set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            Instance = this;
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);

            Popup.Init(this, savedInstanceState);

            if ((int)Build.VERSION.SdkInt > 23)
            {
                try
                {
                    StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
                    using (StrictMode.VmPolicy policy = builder.PenaltyDeathOnFileUriExposure().Build())
                    {
                        StrictMode.SetVmPolicy(policy);
                    }
                }
                catch
                {
                }
            }

            myreceiver = new CustomBroadcastReceiver();
            intentfilter = new IntentFilter("android.intent.action.LOCALE_CHANGED");
            RegisterReceiver(myreceiver, intentfilter);
            LoadApplication(new App());
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            UnregisterReceiver(myreceiver);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwards results so Xamarin.Essentials can complete its pending permission requests
            // before the base handling runs.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        public override
            void OnBackPressed()
        {
            // Passes base.OnBackPressed as the fallback, so an open popup can take the back press
            // before the page stack does.
            Popup.SendBackPressed(base.OnBackPressed);
        }
        #region Photo Library

        /// <summary>
        /// Must hold a fresh source before each pick or capture: OnActivityResult calls SetResult
        /// on it, which throws if unset or already completed.
        /// </summary>
        public TaskCompletionSource<Tuple<Stream, string>> PickImageTaskCompletionSource { get; set; }
        public TaskCompletionSource<string> SaveQRCompletionSource { get; set; }
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if(requestCode==PickImageId)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    Android.Net.Uri uri = data.Data;
                    // Path stays empty when the cursor is null or has no rows.
                    string path = "";
                    ICursor cursor = null;
                    string dataColumn = "";
                    // The column is chosen by substring match against the external image, audio
                    // and video content URIs; a gallery URI under the images URI reads the image
                    // Data column, while a URI from another provider leaves dataColumn empty and
                    // uses uri.Path.
                    if (uri.ToString().Contains(MediaStore.Images.Media.ExternalContentUri.ToString()))
                    {
                        dataColumn = MediaStore.Images.ImageColumns.Data;

                    }
                    else if (uri.ToString().Contains(MediaStore.Audio.Media.ExternalContentUri.ToString()))
                    {
                        dataColumn = MediaStore.Audio.AudioColumns.Data;
                    }
                    else if (uri.ToString().Contains(MediaStore.Video.Media.ExternalContentUri.ToString()))
                    {
                        dataColumn = MediaStore.Video.VideoColumns.Data;
                    }
                    try
                    {
                        cursor = ContentResolver.Query(uri, null, null, null, null);
                        if (cursor != null && cursor.MoveToFirst())
                        {
                            if (dataColumn.Equals(""))
                            {
                                path = uri.Path;
                            }
                            else
                            {
                                path = cursor.GetString(cursor.GetColumnIndex(dataColumn));
                            }
                        }
                    }
                    finally
                    {
                        // Closed in finally so the cursor is released even if the query or column
                        // read throws.
                        cursor?.Close();
                    }
                    // Opened whether or not a path was found; this method never disposes the
                    // stream, it hands it to the waiting caller.
                    var stream = ContentResolver.OpenInputStream(uri);
                    PickImageTaskCompletionSource.SetResult(new Tuple<Stream, string>(stream, path));
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
            else if(requestCode==TakePhotoId)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    Bundle extra = data.Extras;
                    // The bitmap comes from the "data" extra; the result path is empty because
                    // nothing is written to disk.
                    var bitmap = (Bitmap)extra.Get("data");

                    var stream = new MemoryStream();
                    bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    // Compress leaves the position at the end, so rewind for the consumer to read
                    // from byte 0.
                    stream.Seek(0, SeekOrigin.Begin);
                    PickImageTaskCompletionSource.SetResult(new Tuple<Stream, string>(stream, ""));
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
            // Runs for every request code, including ones not handled above.
            this.FinishActivity(requestCode);
        }
        #endregion
    }
}
