/*
 * Stamps latitude and longitude, six decimals each, in yellow near the bottom-left corner of an
 * image and returns it as JPEG at quality 90, recycling both intermediate bitmaps.
 */
using System.IO;
using Android.Graphics;
using SmartCheck.Droid.Services;
using SmartCheck.Services.Watermark;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidAddWatermark))]
namespace SmartCheck.Droid.Services
{
    /* Marca de agua con la posicion GPS en la esquina inferior izquierda de la foto */
    public class AndroidAddWatermark : IAddWatermark
    {
        public byte[] AddWatermark(byte[] image, double latitude, double longitude)
        {
            var decoded = BitmapFactory.DecodeByteArray(image, 0, image.Length);
            // Canvas drawing needs a mutable bitmap, so the decoded one is copied as mutable ARGB
            // and then released.
            var bitmap = decoded.Copy(Bitmap.Config.Argb8888, true);
            decoded.Recycle();
            decoded.Dispose();
            // Text size scales with width, so a 1000-pixel-wide photo gets 40-pixel text.
            var paint = new Paint { Color = Color.Yellow, TextSize = bitmap.Width / 25f, AntiAlias = true };

            // The text starts one text size in from the left, and its baseline sits one text size
            // above the bottom edge.
            new Canvas(bitmap).DrawText($"GPS: {latitude:F6}, {longitude:F6}", paint.TextSize, bitmap.Height - paint.TextSize, paint);

            using (var stream = new MemoryStream())
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                bitmap.Recycle();
                bitmap.Dispose();
                return stream.ToArray();
            }
        }
    }
}
