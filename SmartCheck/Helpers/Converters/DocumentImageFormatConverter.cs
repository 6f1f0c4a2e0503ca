/*
 * Turns a file extension string into an icon image loaded from an embedded resource. A new
 * CustomStreamImageSource is made on each call and replaced only when the lowercased extension
 * matches a listed case; converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SmartCheck.Helpers.Converters
{
    public class DocumentImageFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CustomStreamImageSource ResultImage = new CustomStreamImageSource();

            // A null or non-string value becomes null here and matches no case; "PDF" and "pdf"
            // both match once lowered.
            switch ((value as string)?.ToLower())
            {

                case "pdf":
                    ResultImage = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.PdfIcon.png");
                    break;
                case "docx":
                    ResultImage = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.WordIcon.png");
                    break;
                case "png":
                case "jpg":
                case "jpeg":
                    ResultImage = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.imageIcon.png");
                    break;
                case "xlsx":
                case "xls":
                    ResultImage = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.ExcelIcon.png");
                    break;
                case "avi":
                case "mp4":
                    ResultImage = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.video.png");
                    break;
            }

            // An unknown extension returns the empty source created at the top, not null.
            return ResultImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
