/*
 * Funnels exceptions from four runtime sources into the single OnExceptionThrown event: unhandled
 * AppDomain exceptions, first-chance exceptions, unobserved task exceptions and Android's
 * unhandled exception raiser. The handlers are attached in the constructor and are never detached,
 * so every instance keeps forwarding for the life of the process.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Android.Runtime;
using weldeLix.Services.Logger;

[assembly: Xamarin.Forms.Dependency(typeof(weldeLix.Droid.Services.Logger.AndroidExceptionRegister))]
namespace weldeLix.Droid.Services.Logger
{
    public class AndroidExceptionRegister : IDomainExceptionRegister
    {


        public AndroidExceptionRegister()
        {
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledExceptionThrown;
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceExceptionThrown;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            OnExceptionThrown?.Invoke(e.Exception);
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            OnExceptionThrown?.Invoke(e.Exception);
        }

        private void OnFirstChanceExceptionThrown(object sender, FirstChanceExceptionEventArgs e)
        {
            {
                // First-chance notifications arrive for every thrown exception, including ones
                // caught later, so subscribers see far more than crashes.
                OnExceptionThrown?.Invoke(e.Exception);
            }
        }

        private void OnUnhandledExceptionThrown(object sender, UnhandledExceptionEventArgs e)
        {
            {
                // ExceptionObject is typed as object, so the as cast yields null for a
                // non-Exception object, and that null is passed to subscribers.
                OnExceptionThrown?.Invoke(e.ExceptionObject as Exception);
            }
        }

        public event IDomainExceptionRegister.OnExceptionThrownEventHandler OnExceptionThrown;
    }
}
