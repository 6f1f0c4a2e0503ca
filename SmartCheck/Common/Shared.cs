/*
 * Selection state that screens share through one static instance: the selected zone, template and
 * action, flags, callbacks, and Rx subjects that screens publish on and subscribe to. Most
 * subjects are exposed both as the Subject, so any screen can push values, and as a read-only
 * IObservable. Selected-item events can only be published through InvokeSelectedItem.
 */
using System;
using System.Reactive.Subjects;
using SmartCheck.Models;
using SmartCheck.Models.VDOs;

namespace SmartCheck.Common
{
    /* Estado de seleccion que comparten las pantallas */
    public class Shared
    {
        /// <summary>
        /// Created once when the type loads, and every screen reads and writes this same object.
        /// </summary>
        public static Shared Instance { get; } = new Shared();

        public enum OnTypeContent { ZoneList, ContentZone }
        public enum SelectedTabType { EnCurso, Plantillas, Periodicos, Enviados }

        /// <summary>
        /// These two flags are static, unlike the rest of the state, so they are read through the
        /// type and not through Instance.
        /// </summary>
        public static bool MigrateFiles { get; set; }
        public static bool DownloadPhotos { get; set; }

        public bool IsBusyFromReportActions { get; set; }
        public bool UpdatingRotation { get; set; }
        public bool isScanning { get; set; }
        public bool FromTemplate { get; set; }
        public string ReportItemUidSelected { get; set; }
        public string LastPathToBack { get; set; }

        public VDO_Zone ZoneSelected { get; set; }
        public VDO_Checklist VDOTemplateSelected { get; set; }
        public VDO_Action VDOActionSelected { get; set; }

        public Action OnNestedReportDelegate { get; set; }
        public Action ReloadData { get; set; }
        public Action<bool> OnCloseActionDelegate { get; set; }
        public Action<bool> OnOpenDocumentActionDelegate { get; set; }

        public Subject<string> OnMenuListChangedSubject { get; } = new Subject<string>();
        public Subject<bool> OnCloseReport_Subject { get; } = new Subject<bool>();
        public IObservable<bool> OnCloseReport_Observ => OnCloseReport_Subject;
        public Subject<bool> OnCloseAction_Subject { get; } = new Subject<bool>();
        public IObservable<bool> OnCloseAction_Observ => OnCloseAction_Subject;
        public Subject<OnTypeContent> OnTypeContentSubject { get; } = new Subject<OnTypeContent>();
        public IObservable<OnTypeContent> OnTypeContentObserv => OnTypeContentSubject;
        public Subject<bool> OnOnlineModeSync_Subject { get; } = new Subject<bool>();
        public IObservable<bool> OnOnlineModeSync_Observ => OnOnlineModeSync_Subject;

        /// <summary>
        /// Kept private so only InvokeSelectedItem can publish, and subscribers receive the zone as
        /// Item1 and the list type as Item2.
        /// </summary>
        private readonly Subject<Tuple<string, string>> onSelectedItemCompleted = new Subject<Tuple<string, string>>();
        public IObservable<Tuple<string, string>> OnSelectedItemCompleted => onSelectedItemCompleted;

        /* Zona y tipo de lista elegidos en el menu lateral */
        public void InvokeSelectedItem(string zone, string typeList)
        {
            onSelectedItemCompleted.OnNext(Tuple.Create(zone, typeList));
        }
    }
}
