/*
 * Appends log lines to one text file per day per log name, using FileManager for the platform
 * path; exceptions also go to a separate fatal file.
 */
using System;
using System.IO;
using Xamarin.Forms;
using weldeLix.Services.FileStorage;
namespace weldeLix.Services.Logger {
    public class FileLoggerHandler : ILoggerHandler {

        private readonly string realFileName;

        public FileLoggerHandler(string fn) {
            realFileName = fn;
        }

        /// <summary>
        /// The file name comes from the date argument, as name, underscore, dd-MM-yyyy and .txt;
        /// the write is queued to the main thread, so the call returns before the line is on disk.
        /// </summary>
        public void HandleLogData(string data, DateTime date, bool drawDate) {
            Device.BeginInvokeOnMainThread(() =>
            {
                using (StreamWriter sw = File.AppendText(FileManager.Instance.GetPlatformFilePath(realFileName + "_" + date.ToString("dd-MM-yyyy") + ".txt")))
                {
                    string cleanData = drawDate ? DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " -- " + data : data;
                    sw.WriteLine(cleanData);
                }
            });
        }

        /// <summary>
        /// The fatal file is written at once on the calling thread; the message is then also queued
        /// for the daily log with an EXCEPTION THROWN banner.
        /// </summary>
        public void HandleExceptionThrown(Exception exception, DateTime date, bool drawDate) {

            using (StreamWriter sw = File.AppendText(FileManager.Instance.GetPlatformFilePath(realFileName + "_fatal_" + date.ToString("dd-MM-yyyy") + ".txt"))) {
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " -- " + exception.Message);
                HandleLogData("******** EXCEPTION THROWN: " + exception.Message + " ********", date, drawDate);
            }

        }
    }
}
