/*
 * Builds an action-editing form in code and binds each field, status button and command to
 * ActionViewModel properties by name. The constructor builds the layout and the shell title view.
 * OnAppearing and OnDisappearing forward to that title view, and OnAppearing sets the binding
 * context. While IsRunningLoading is true, a dimmed overlay with a spinner covers the form and
 * triggers disable it.
 */
using AsyncAwaitBestPractices.MVVM;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using SmartCheck.Base;
using SmartCheck.Controls;
using SmartCheck.Helpers;
using System;
using System.Reactive.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartCheck.Features.Acciones
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class ActionView : BaseContentPage<ActionViewModel>
    {
        private ShellTitleView headerShellTitleView;

        public ActionView()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            headerShellTitleView.Appearing(false);
            base.OnAppearing();

            // The bindings made in InitializeComponent name only a path, so they have no source
            // until this assignment.
            BindingContext = ViewModel;
        }

        protected override void OnDisappearing()
        {
            headerShellTitleView.Disappearing(false);
            base.OnDisappearing();
        }

        private void InitializeComponent()
        {
            headerShellTitleView = new ShellTitleView();
            Shell.SetTitleView(this, headerShellTitleView);

            var zoneLabel = new Label { FontAttributes = FontAttributes.Bold };
            zoneLabel.SetBinding(Label.TextProperty, nameof(ActionViewModel.ActionTitleZone));

            var templateLabel = new Label();
            templateLabel.SetBinding(Label.TextProperty, nameof(ActionViewModel.ActionTitleTemplate));

            var nameEntry = new Entry();
            nameEntry.SetBinding(Entry.TextProperty, nameof(ActionViewModel.ActionName));

            var estimatedDatePicker = new DatePicker();
            estimatedDatePicker.SetBinding(DatePicker.DateProperty, nameof(ActionViewModel.ActionEstimatedDate));

            var executionDatePicker = new DatePicker();
            executionDatePicker.SetBinding(DatePicker.DateProperty, nameof(ActionViewModel.ActionExecutionDate));

            var statusLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    CreateStatusButton(nameof(ActionViewModel.OpenedIcon), "DB9DEC25-EB74-EA11-80F9-0050562E716F"),
                    CreateStatusButton(nameof(ActionViewModel.ExecutingIcon), "93BAEF72-93D9-EB11-80FB-0050562E716F"),
                    CreateStatusButton(nameof(ActionViewModel.ClosedIcon), "209104F5-FB85-EA11-80F9-0050562E716F")
                }
            };

            var responsibleEntry = new Entry();
            responsibleEntry.SetBinding(Entry.TextProperty, nameof(ActionViewModel.Responsible));

            var executorEntry = new Entry();
            executorEntry.SetBinding(Entry.TextProperty, nameof(ActionViewModel.Executor));

            var descriptionEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges };
            descriptionEditor.SetBinding(Editor.TextProperty, nameof(ActionViewModel.ActionDescription));

            var agregateButton = new ImageButton { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start };
            agregateButton.Triggers.Add(CreateDisableWhileLoadingTrigger(typeof(ImageButton)));
            agregateButton.SetBinding(ImageButton.SourceProperty, nameof(ActionViewModel.AgregateIcon));
            agregateButton.SetBinding(ImageButton.CommandProperty, nameof(ActionViewModel.AgregateDocumentsCommand));

            var cancelButton = new Button { Text = "Cancelar", HorizontalOptions = LayoutOptions.FillAndExpand };
            cancelButton.SetBinding(Button.CommandProperty, nameof(ActionViewModel.OnCancelCommand));

            var deleteButton = new Button { Text = "Eliminar", HorizontalOptions = LayoutOptions.FillAndExpand };
            deleteButton.SetBinding(BackgroundColorProperty, nameof(ActionViewModel.DeleteBackgroundColor));
            deleteButton.SetBinding(Button.CommandProperty, nameof(ActionViewModel.OnDeleteCommand));

            var saveButton = new Button { Text = "Guardar", HorizontalOptions = LayoutOptions.FillAndExpand };
            saveButton.SetBinding(Button.CommandProperty, nameof(ActionViewModel.OnSaveCommand));

            var formLayout = new StackLayout
            {
                Padding = new Thickness(15),
                Spacing = 10,
                Children =
                {
                    zoneLabel,
                    templateLabel,
                    new Label { Text = "Nombre" },
                    nameEntry,
                    new Label { Text = "Fecha estimada" },
                    estimatedDatePicker,
                    new Label { Text = "Fecha de ejecución" },
                    executionDatePicker,
                    new Label { Text = "Estado" },
                    statusLayout,
                    new Label { Text = "Responsable" },
                    responsibleEntry,
                    new Label { Text = "Ejecutor" },
                    executorEntry,
                    new Label { Text = "Descripción" },
                    descriptionEditor,
                    new Label { Text = "Documentos" },
                    agregateButton,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { cancelButton, deleteButton, saveButton }
                    }
                }
            };
            formLayout.Triggers.Add(CreateDisableWhileLoadingTrigger(typeof(StackLayout)));

            var loadingIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ActionViewModel.IsRunningLoading));
            loadingIndicator.SetBinding(IsVisibleProperty, nameof(ActionViewModel.IsRunningLoading));

            var loadingOverlay = new Grid
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.3),
                Children = { loadingIndicator }
            };
            loadingOverlay.SetBinding(IsVisibleProperty, nameof(ActionViewModel.IsRunningLoading));

            Content = new Grid
            {
                Children =
                {
                    new ScrollView { Content = formLayout },
                    loadingOverlay
                }
            };
        }

        private static ImageButton CreateStatusButton(string iconPath, string status)
        {
            var statusButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                CommandParameter = status
            };
            statusButton.SetBinding(ImageButton.CommandProperty, nameof(ActionViewModel.OnChangeCommand));
            // iconPath is a view-model property name, not a file path.
            statusButton.SetBinding(ImageButton.SourceProperty, iconPath);
            return statusButton;
        }

        private static DataTrigger CreateDisableWhileLoadingTrigger(Type targetType)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(nameof(ActionViewModel.IsRunningLoading)),
                Value = true
            };
            // The setter applies only while the value is true, so IsEnabled returns to its earlier
            // value once loading ends.
            trigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            return trigger;
        }
    }
}
