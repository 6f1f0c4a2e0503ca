/*
 * Maps a file path bound from the UI to a thumbnail image. The text after the last dot picks a
 * bundled icon for documents, spreadsheets and videos. Image files show their own content when
 * they exist on disk. Only the display direction is supported.
 */
using System;
using System.Globalization;
using System.IO;

using Xamarin.Forms;

namespace SmartCheck.Helpers.Converters
{
    public class ItemHighlightedImageConverter : IValueConverter
    {
        public ItemHighlightedImageConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            ImageSource source = "";

            if (value != null)
            {
                var path = value as string;
                // The extension is whatever follows the final dot, so "report.v2.PDF" yields
                // "PDF". A path with no dot yields the whole path, which matches no case.
                var extensionarray = path.Split(".");
                var extension = extensionarray[extensionarray.Length - 1];
                // Lower-casing makes the match case-insensitive, so "JPG" and "jpg" take the same
                // branch, while extensions not listed leave source unchanged.
                switch (extension.ToLower())
                {
                    case "pdf":
                        source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.PdfIcon.png");
                        break;
                    case "docx":
                        source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.WordIcon.png");
                        break;
                    case "png":
                    case "jpg":
                    case "jpeg":
                        // An image is previewed from the file itself only if it exists locally;
                        // otherwise a generic image icon is shown instead.
                        if (File.Exists(path))
                        {
                            source = ImageSource.FromFile(path);
                        }
                        else
                        {
                            source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.imageIcon.png");
                        }
                        break;
                    case "xlsx":
                    case "xls":
                        source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.ExcelIcon.png");
                        break;
                    case "mp4":
                    case "avi":
                        source = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.video.png");
                        break;
                }
                return source;
            }
            // A null binding value yields null rather than an image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
