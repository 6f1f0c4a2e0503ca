using System;

namespace weldeLix.Services.Logger {
    /// <summary>
    /// Where LoggerService writes (FileLoggerHandler by default)
    /// </summary>
    public interface ILoggerHandler {
        void HandleLogData(string data, DateTime date, bool drawDate);
        void HandleExceptionThrown(Exception exception, DateTime date, bool drawDate);
    }

    /// <summary>
    /// Platform: tells of the exceptions thrown in the app (implemented on Android by weldeLix.Droid)
    /// </summary>
    public interface IDomainExceptionRegister {
        delegate void OnExceptionThrownEventHandler(Exception exception);

        /// <summary>
        /// On Android this includes first-chance exceptions, which are raised even when caught
        /// later. The exception may be null.
        /// </summary>
        event OnExceptionThrownEventHandler OnExceptionThrown;
    }
}
