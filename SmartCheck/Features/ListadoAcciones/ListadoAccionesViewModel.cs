/*
 * Loads all actions on each appearing and shows only those that pass every filter. The full list
 * stays in allActions, and ActionsList is rebuilt from it whenever the filter command runs. Text
 * filters match case-insensitively anywhere in the field, date filters compare whole days with
 * inclusive bounds, and an empty filter lets everything through. Picking an action stores it in
 * Shared and opens the action page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using SmartCheck.Base;
using SmartCheck.Common;
using SmartCheck.Models.DAOs;
using SmartCheck.Models.VDOs;
using Xamarin.Forms;

namespace SmartCheck.Features.ListadoAcciones
{
    /* Lista de acciones del usuario con sus filtros (nombre, fechas estimada y de ejecucion, responsable, ejecutor) */
    public class ListadoAccionesViewModel : BaseTemplateViewModel
    {
        #region Commands

        public Command ShowFiltersCommand { get; set; }
        public Command FilterListCommand { get; set; }
        public Command ItemListSelectedCommand { get; set; }

        #endregion Commands

        #region Members

        /// <summary>
        /// Starts empty so filtering works before the first load, and a null result from the DAO is
        /// also replaced by an empty list.
        /// </summary>
        private List<VDO_Action> allActions = new List<VDO_Action>();
        private IList<VDO_Action> actionsList;
        private bool areFiltersVisible;
        private string actionNameFilter;
        private string actionResponsibleFilter;
        private string actionExecutorFilter;
        private DateTime? selectedEstimatedStartDate;
        private DateTime? selectedEstimatedEndDate;
        private DateTime? selectedExecutionStartDate;
        private DateTime? selectedExecutionEndDate;

        #endregion

        #region Constructor

        public ListadoAccionesViewModel()
        {
            ShowFiltersCommand = new Command(() => AreFiltersVisible = !AreFiltersVisible);
            FilterListCommand = new Command(FilterList);
            ItemListSelectedCommand = new Command<VDO_Action>(ItemListSelected);
        }

        public override Task AppearingAsync()
        {
            // Loading starts without being awaited, so appearing returns at once while
            // IsRunningLoading shows progress.
            CargarAcciones().SafeFireAndForget();
            return base.AppearingAsync();
        }

        public async Task CargarAcciones()
        {
            IsRunningLoading = true;
            allActions = await DAO_Action.GetAllActionsAux() ?? new List<VDO_Action>();
            // Filters set before the data arrived are applied to the newly loaded list.
            FilterList();
            IsRunningLoading = false;
        }

        #endregion

        #region Properties

        public IList<VDO_Action> ActionsList
        {
            get => actionsList;
            set => SetProperty(ref actionsList, value);
        }

        public bool AreFiltersVisible
        {
            get => areFiltersVisible;
            set => SetProperty(ref areFiltersVisible, value);
        }

        public string ActionNameFilter
        {
            get => actionNameFilter;
            set => SetProperty(ref actionNameFilter, value);
        }

        public string ActionResponsibleFilter
        {
            get => actionResponsibleFilter;
            set => SetProperty(ref actionResponsibleFilter, value);
        }

        public string ActionExecutorFilter
        {
            get => actionExecutorFilter;
            set => SetProperty(ref actionExecutorFilter, value);
        }

        public DateTime? SelectedEstimatedStartDate
        {
            get => selectedEstimatedStartDate;
            set => SetProperty(ref selectedEstimatedStartDate, value);
        }

        public DateTime? SelectedEstimatedEndDate
        {
            get => selectedEstimatedEndDate;
            set => SetProperty(ref selectedEstimatedEndDate, value);
        }

        public DateTime? SelectedExecutionStartDate
        {
            get => selectedExecutionStartDate;
            set => SetProperty(ref selectedExecutionStartDate, value);
        }

        public DateTime? SelectedExecutionEndDate
        {
            get => selectedExecutionEndDate;
            set => SetProperty(ref selectedExecutionEndDate, value);
        }

        #endregion Properties

        #region Filters

        /// <summary>
        /// Setting a filter property alone does not refilter; the list changes only when
        /// FilterListCommand runs or after a load.
        /// </summary>
        private void FilterList()
        {
            ActionsList = allActions.Where(action =>
                Contains(action.ActionName, ActionNameFilter) &&
                Contains(action.ActionResponsible, ActionResponsibleFilter) &&
                Contains(action.ActionExecutor, ActionExecutorFilter) &&
                InRange(action.ActionEstimatedDate, SelectedEstimatedStartDate, SelectedEstimatedEndDate) &&
                InRange(action.ActionExecutionDate, SelectedExecutionStartDate, SelectedExecutionEndDate)).ToList();
        }

        private static bool Contains(string value, string filter)
        {
            // A null field counts as empty text, so any non-empty filter excludes it. For example,
            // the filter "pum" matches "Pump A" under the current culture.
            return string.IsNullOrEmpty(filter) || (value ?? string.Empty).IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static bool InRange(DateTime? date, DateTime? start, DateTime? end)
        {
            if (start == null && end == null)
                return true;
            // Once either bound is set, an action without that date is excluded. Times are
            // dropped, so a start and end on the same day accept an action at any hour of that
            // day, and either bound may be left open.
            return date != null && (start == null || date.Value.Date >= start.Value.Date) && (end == null || date.Value.Date <= end.Value.Date);
        }

        #endregion

        #region Navegation

        private async void ItemListSelected(VDO_Action action)
        {
            Shared.Instance.VDOActionSelected = action;
            // The route carries no parameters, so the chosen action and the FromTemplate flag
            // travel through Shared.
            Shared.Instance.FromTemplate = false;
            await Shell.Current.GoToAsync("//ContentApp/Action");
        }

        #endregion
    }
}
