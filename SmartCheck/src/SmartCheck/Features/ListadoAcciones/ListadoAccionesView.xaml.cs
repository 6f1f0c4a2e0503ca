namespace SmartCheck.Features.ListadoAcciones
{
    using SmartCheck.Base;
    using SmartCheck.Common;
    using SmartCheck.Messaging;
    using SmartCheck.Messaging.Messages;
    using SmartCheck.Views.PopUps;
    using Xamarin.Forms;

    /// <summary>
    /// Defines the <see cref="ListadoAccionesView" />.
    /// </summary>
    public partial class ListadoAccionesView : BaseContentPage<ListadoAccionesViewModel>
    { }
}
