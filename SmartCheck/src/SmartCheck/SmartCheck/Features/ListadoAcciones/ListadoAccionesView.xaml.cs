/*
 * Builds the compiled XAML page and copies boolean messages sent by its view model into the page's
 * IsRunningLoading flag.
 */
using FFImageLoading.Forms;
using SmartCheck.Base;
using SmartCheck.Controls;
using SmartCheck.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.ListadoAcciones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoAccionesView : BaseContentPage<ListadoAccionesViewModel>
    {
        public ListadoAccionesView() : base()
        {
            InitializeComponent();

            // Only messages with this key, sent by a ListadoAccionesViewModel with a bool payload,
            // reach this handler, which is registered for this page instance.
            MessagingCenter.Subscribe<ListadoAccionesViewModel, bool>(this, MessageCenterHelpers.OBSERVE_IS_RUNNING_LOADING, (sender, arg) =>
            {
                this.IsRunningLoading = arg;
            });
        }
    }
}
