/*
 * View model for a library explorer whose side pane hosts one of several pane view models, chosen
 * by a string key. The SetPane command resolves the matching pane view model from the
 * application's composition container, makes its view the active item and records it in a list of
 * panes already shown. Selection, clearing and refresh calls are forwarded to the current pane
 * view model and to the active view. Once Init has subscribed to the entity controller's
 * SavingChanges event, each raised event resets every recorded pane and then refreshes the current
 * one. Pane placement and the selected pane index live in the user settings service rather than in
 * fields.
 */
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using AlfaReader.ReaderService;
using MahApps.Metro.Controls;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.Controllers;
using System.Windows.Input;
using SoltaRia.GALRILOR.Resources;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    [Export]
    public class LibraryExplorerViewModel : ViewModel<ILibraryExplorerView>
    {

        private object selectedMenuItem;
        /// <summary>
        /// Stays true until the first HamburgerMenuItem selection has opened its pane; after that,
        /// SelectedMenuItem only stores and notifies.
        /// </summary>
        private bool isStart = true;
        private object selectedItem;
        private IPaneView activeItem;
        private BasePaneViewModel currentPaneViewModel;
        private readonly IUserSettingsService settings;

        [ImportingConstructor]
        public LibraryExplorerViewModel(ILibraryExplorerView view, IUserSettingsService settings)
            : base(view)
        {
            this.settings = settings;
            // SetPane receives the pane key string as its command parameter; ChangeSide takes no
            // parameter.
            SetPane = new DelegateCommand<object>(SetPaneMethod);
            ChangeSide = new DelegateCommand(ChangeSideMethod);
        }

        private void ChangeSideMethod()
        {
            // Left becomes Right, and any other placement becomes Left.
            settings.LibraryPanePlacement = (settings.LibraryPanePlacement == SplitViewPanePlacement.Left
                ? SplitViewPanePlacement.Right
                : SplitViewPanePlacement.Left);
            // The button text is computed from settings, which raise no notification here, so the
            // change is announced by hand.
            this.RaisePropertyChanged("ChangeSideButtonText");
            IsPaneOpen = false;
        }

        public string ChangeSideButtonText
        {
            get
            {
                // The text names the opposite side: a pane on the left shows MoveRight, and any
                // non-left placement shows MoveLeft.
                if (settings.LibraryPanePlacement != SplitViewPanePlacement.Left)
                {
                    return Strings.MoveLeft;
                }
                else
                {
                    return Strings.MoveRight;
                }
            }
        }

        public ICommand ChangeSide { get; set; }

        private void SetPaneMethod(object obj)
        {
            // A non-string parameter or an unknown key leaves CurrentPaneViewModel unchanged, but
            // the steps after the switch still run for every call.
            var item = obj as string;
            if (item != null)
                switch (item)
                {
                    // Each key maps to one pane view model type, resolved from the container at
                    // the moment of the call.
                    case "pub": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<PublishersPaneViewModel>(); break;
                    case "ser": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<SeriesPaneViewModel>(); break;
                    case "tag": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<TagsPaneViewModel>(); break;
                    case "genre": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<GenresPaneViewModel>(); break;
                    case "auth": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<AuthorsPaneViewModel>(); break;
                    case "title": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<TitlesPaneViewModel>(); break;
                    case "years": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<YearsPaneViewModel>(); break;
                    case "ext": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<ExtensionPaneViewModel>(); break;
                    case "history": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<HistoryPaneViewModel>(); break;
                    case "rating": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<RatingPaneViewModel>(); break;
                    case "format": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<FormatPaneViewModel>(); break;
                    case "languages": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<LanguagesPaneViewModel>(); break;
                    case "dupl": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<DuplicatesPaneViewModel>(); break;
                    case "queries": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<QueriesPaneViewModel>(); break;
                    case "location": CurrentPaneViewModel = ApplicationController.Container.GetExportedValue<LocationPaneViewModel>(); break;                        
                    default:
                        break;
                }
            // The menu pane closes after any choice, so picking an entry also dismisses the menu.
            IsPaneOpen = false;
            // The view is cast to IPaneView, so ActiveItem is null when the pane's view does not
            // implement that interface.
            ActiveItem = CurrentPaneViewModel.View as IPaneView;
            // Each pane view model is recorded only once, so ResetPane resets it only once per
            // save.
            if (!initializedPaneViewModels.Contains(CurrentPaneViewModel))
            {
                initializedPaneViewModels.Add(CurrentPaneViewModel);
            }
        }     

        public object SelectedMenuItem
        {
            get { return selectedMenuItem; }
            set
            {
                selectedMenuItem = value;
                RaisePropertyChanged("SelectedMenuItem");
                var item = value as HamburgerMenuItem;
                // Only the very first menu selection opens a pane here, using the menu item's
                // CommandParameter as the key.
                if (item != null && isStart)
                {
                    SetPaneMethod(item.CommandParameter);
                    isStart = false;
                }
            }
        }

        public int SelectedPaneIndex
        {
            get
            {
                // Backed directly by user settings, so the value persists with them instead of
                // being held in this view model.
                return settings.SelectedPaneIndex;
            }
            set
            {
                settings.SelectedPaneIndex = value;
                RaisePropertyChanged("SelectedPaneIndex");
            }
        }

        public object SelectedItem
        {
            get
            {
                return selectedItem;

            }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public BasePaneViewModel CurrentPaneViewModel
        {
            get
            {
                return currentPaneViewModel;
            }

            set
            {
                currentPaneViewModel = value;
                RaisePropertyChanged("CurrentPaneViewModel");
            }
        }

        public void SelectItem(object obj)
        {
            // Does nothing until a pane has been chosen.
            CurrentPaneViewModel?.SelectViewItem(obj);
        }

        public ICommand SetPane { get; set; }

        public IPaneView ActiveItem
        {
            get
            {
                return activeItem;
            }
            set
            {
                activeItem = value;
                RaisePropertyChanged("ActiveItem");
            }
        }

        public void ClearSelection()
        {
            // Both calls are skipped when their target is null, for example before any pane has
            // been shown.
            ActiveItem?.ClearSelection();
            CurrentPaneViewModel?.ClearSelection();
        }

        public void Refresh()
        {
            // The pane view model refreshes before its view, the reverse of the order used by
            // ClearSelection.
            CurrentPaneViewModel?.Refresh();
            ActiveItem?.Refresh();
        }
       
       

        public void Init()
        {
            // Removing before adding keeps a single subscription when Init runs more than once;
            // removing a handler that was never added has no effect.
            ApplicationController.Container.GetExportedValue<IEntityController>().SavingChanges -= EntityController_SavingChanges;
            ApplicationController.Container.GetExportedValue<IEntityController>().SavingChanges += EntityController_SavingChanges;
        }

        private void EntityController_SavingChanges(object sender, EventArgs e)
        {
            ResetPane();
        }

        /// <summary>
        /// Filled by SetPaneMethod and never emptied, so it holds every pane shown since
        /// construction.
        /// </summary>
        readonly List<BasePaneViewModel> initializedPaneViewModels = new List<BasePaneViewModel>();

        public void ResetPane()
        {
            // Every recorded pane is reset, but the Refresh call that follows refreshes only the
            // current pane and the active view.
            foreach (var item in initializedPaneViewModels)
            {
                item?.Reset();
            }
            Refresh();
        }

        private bool isPaneOpen;

        /// <summary>
        /// Set to false by both ChangeSideMethod and SetPaneMethod so that the menu closes after
        /// either action.
        /// </summary>
        public bool IsPaneOpen
        {
            get { return isPaneOpen; }
            set
            {
                isPaneOpen = value;
                RaisePropertyChanged("IsPaneOpen");
            }
        }
    }
}
