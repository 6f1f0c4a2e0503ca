/*
 * Sends log text, and exceptions reported by the IDomainExceptionRegister, to an ILoggerHandler,
 * stamping each with the current time and the DrawDate setting.
 */
using System;
using Xamarin.Forms;

namespace weldeLix.Services.Logger {
    public class LoggerService {
        private readonly ILoggerHandler loggerHandler;

        public bool DrawDate { get; set; } = true;

        /// <summary>
        /// Passing false for checkExceptions skips the subscription, so only Log calls reach the
        /// handler.
        /// </summary>
        public LoggerService(ILoggerHandler loggerHandler, bool checkExceptions = true) {
            this.loggerHandler = loggerHandler;
            if (checkExceptions) {
                DependencyService.Get<IDomainExceptionRegister>().OnExceptionThrown += OnExceptionThrown;
            }
        }

        public LoggerService(string filename, bool checkExceptions = true) : this(new FileLoggerHandler(filename), checkExceptions) {

        }


        public void Log(String data) {
            OnLog(data);
        }

        private void OnLog(String data) {
            loggerHandler.HandleLogData(data, DateTime.Now, DrawDate);
        }

        private void OnExceptionThrown(Exception e) {
            loggerHandler.HandleExceptionThrown(e, DateTime.Now, DrawDate);
        }
    }
}
