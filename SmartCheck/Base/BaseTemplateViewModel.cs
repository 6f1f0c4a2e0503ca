/*
 * View model base with a loading flag that raises change notifications, plus empty appearing and
 * disappearing hooks that pages call.
 */
using System;
using System.Threading.Tasks;
using MvvmHelpers;

namespace SmartCheck.Base
{
    public class BaseTemplateViewModel : BaseViewModel
    {
        protected IDisposable SyncEndSubcription;

        bool isRunningLoading;
        public bool IsRunningLoading
        {
            get => isRunningLoading;
            set => SetProperty(ref isRunningLoading, value);
        }

        public virtual Task AppearingAsync() => Task.CompletedTask;

        public virtual void Disappearing()
        {
        }
    }
}
