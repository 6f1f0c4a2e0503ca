/*
 * Abstract base for checklist rows bound to the UI. It holds the item's identity, visibility,
 * mandatory and conditional settings and answered state, and raises change notifications where
 * bindings must update. The constructor wires SaveDataCommand and CommentCommand to the abstract
 * SaveData and SaveCommentBD. Each subclass supplies those methods and ClearAnswer, while views
 * bind only to this base. OnAnswered is a public callback left for other code to assign and
 * invoke.
 */
using System;
using System.Threading.Tasks;
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using SmartCheck.Helpers;
using Xamarin.Forms;

namespace SmartCheck.Models.VDOs
{
    public abstract class VDO_ChecklistGeneralItem : ObservableObject
    {
        #region Properties
        /// <summary>
        /// Each instance loads its own stream for this embedded icon when it is created. The two
        /// icons below work the same way.
        /// </summary>
        private CustomStreamImageSource agregateIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregar.png");
        public CustomStreamImageSource AgregateIcon
        {
            get
            {
                return agregateIcon;
            }
            set
            {
                agregateIcon = value;
                OnPropertyChanged(nameof(AgregateIcon));
            }
        }

        private CustomStreamImageSource agregateActionIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.agregarActionIcon.png");
        public CustomStreamImageSource AgregateActionIcon
        {
            get
            {
                return agregateActionIcon;
            }
            set
            {
                agregateActionIcon = value;
                OnPropertyChanged(nameof(AgregateActionIcon));
            }
        }

        private CustomStreamImageSource notEnabledActionIcon = ImageResourceExtension.GetStreamForResource("SmartCheck.Resources.Images.notEnabledActionIcon.png");
        public CustomStreamImageSource NotEnabledActionIcon
        {
            get
            {
                return notEnabledActionIcon;
            }
            set
            {
                notEnabledActionIcon = value;
                OnPropertyChanged(nameof(NotEnabledActionIcon));
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification, so they need their values before the
        /// row is bound.
        /// </summary>
        public string ItemUid { get; set; }

        public string ItemName { get; set; }

        private string itemDescription;
        public string ItemDescription
        {
            get
            {
                return itemDescription;
            }
            set
            {
                // SetProperty raises PropertyChanged only when the new value differs from the
                // stored one.
                SetProperty(ref itemDescription, value);
            }
        }

        private GridLength infoHeight = GridLength.Auto;
        public GridLength InfoHeight
        {
            get { return infoHeight; }
            set
            {
                SetProperty(ref infoHeight, value);
            }
        }

        private bool isVisible;
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                SetProperty(ref isVisible, value);
            }
        }

        /// <summary>
        /// Le comunica a la pregunta que ha recibido una respuesta
        /// </summary>
        public Action<string, string> OnAnswered;

        /// <summary>
        /// Goes through IsVisible, so bindings are notified only when the state actually changes.
        /// </summary>
        public void ChangeVisibleState(bool state) => IsVisible = state;

        public string ReportUid { get; set; }

        #region MANDATORY_ITEM
        public string UnitName { get; set; }

        public bool IsMandatoryData { get; set; }

        /// <summary>
        /// Numero de caracteres de respuesta obligatorios
        /// </summary>
        public string CharacterMandatoryData { get; set; }
        #endregion

        #region COMPLETE_ITEM
        private bool isAnswered = false;
        /// <summary>
        /// Compleción del item
        /// </summary>
        public bool IsAnswered 
        { 
            get { return isAnswered; }
            set
            {
                SetProperty(ref isAnswered, value);
            }
        }
        #endregion

        //COMPLETE_ACTION
        public bool IsQuestionToAnswer { get; set; }
        public bool CanAnsweredQuestion { get; set; }

        /// <summary>
        /// IsConditional, ConditionalParentUID and ConditionalParentValue carry the condition data,
        /// and none of them notify on change.
        /// </summary>
        public bool IsConditional { get; set; }

        public string ConditionalParentUID { get; set; }

        public string ConditionalParentValue { get; set; }

        public string TemplateUID { get; set; }

        public IAsyncCommand SaveDataCommand { get; set; }

        public IAsyncCommand CommentCommand { get; set; }

        public string temporalReportItemUID { get; set; }
        #endregion

        /// <summary>
        /// The SaveData method group dispatches virtually, so the command runs the subclass
        /// override even though it is created in the base constructor.
        /// </summary>
        public VDO_ChecklistGeneralItem()
        {
            SaveDataCommand = new AsyncCommand(SaveData);
            // The lambda defers the call to SaveCommentBD until the command runs.
            CommentCommand = new AsyncCommand(() => SaveCommentBD());
        }

        public abstract Task SaveData();

        public abstract Task SaveCommentBD();

        public abstract void ClearAnswer();
    }
}
