/*
 * Backs a dialog that applies chosen parameter values to every book currently selected in the
 * BookController, in one batch. The user ticks IsSet flags for the parameters to change (rating,
 * publication date, publisher, series, genres, authors, tags, language, format and five custom
 * fields) and fills in their values, picking entities through other controllers' dialogs.
 * SetCommand is enabled once at least one flag is on. It opens a progress dialog whose work action
 * walks a copy of the selection, passes each ticked value to a BookManager for that book, and then
 * saves. The progress view model is held in a field only while that dialog is open, because the
 * work action reads its worker and counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Controls;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Properties;
using SoltaRia.GALRILOR.Applications.Repository;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Domain;
using SoltaRia.GALRILOR.Resources;
using SoltaRia.Common;
using SoltaRia.DataRepository;
using Newtonsoft.Json;
using MessageBox = SoltaRia.GALRILOR.Applications.Views.MessageBox;
using DelegateCommand = SoltaRia.Common.DelegateCommand;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// MEF non-shared creation gives every GetExportedValue call a fresh instance, so flags,
    /// selections and the dialog result never carry over from an earlier opening of the dialog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class EditBooksParametersViewModel : ViewModel<IEditBooksParametersView>
    {
        #region Fields
        /// <summary>
        /// Stays false unless OKHandler runs, so closing the window any other way makes ShowDialog
        /// report false.
        /// </summary>
        private bool dialogResult;
        readonly DelegateCommand okCommand;
        private readonly IEntityService entityService;
        /// <summary>
        /// Starts at 0 rather than null, so a rating applied without touching the control passes 0
        /// to SetRating.
        /// </summary>
        private double? selectedRating = 0;

        private string language;
        private string fomat;
        private string cutom1;
        private string cutom2;
        private string cutom3;
        private string cutom4;
        private string cutom5;

        #endregion
        #region Ctor

        [ImportingConstructor]
        public EditBooksParametersViewModel(IEditBooksParametersView view)
            : base(view)
        {
            // The entity service comes from the container rather than the importing constructor.
            // It supplies the pick lists and the repository used for the final bulk update.
            this.entityService = ApplicationController.Container.GetExportedValue<IEntityService>();
            // CanOK always returns true, so OK is never disabled.
            this.okCommand = new DelegateCommand(this.OKHandler, this.CanOK);

            // SetCommand's CanSet checks only the IsSet flags, not whether the matching values are
            // filled in.
            this.setcommand = new DelegateCommand(this.SetMethod, this.CanSet);
            this.selectpublisher = new DelegateCommand(this.SelectPublisherMethod);


            this.selectseries = new DelegateCommand(this.SelectSeriesMethod);

            this.addGenre = new DelegateCommand(AddGenreMethod, CanAddGenre);

            this.deleteGenre = new DelegateCommand(DeleteGenreMethod, CanDeleteGenre);


            this.addauthor = new DelegateCommand(AddAuthorMethod, CanAddAuthor);

            this.deleteauthor = new DelegateCommand(DeleteAuthorMethod, CanDeleteAuthor);

            this.addTag = new DelegateCommand(AddTagMethod, CanAddTag);

            this.deleteTag = new DelegateCommand(DeleteTagMethod, CanDeleteTag);


            // Help is the only command here held in an auto-property; the others use backing
            // fields assigned in this constructor.
            this.Help = new DelegateCommand(HelpMethod);
        }

        public ICommand Help { get; set; }

        private void HelpMethod()
        {
            // Passes this dialog's view to the help service so the help opens for it.
            ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ViewCore);
        }

        public double? SelectedRating
        {
            get { return selectedRating; }
            set
            {
                selectedRating = value;

                RaisePropertyChanged("SelectedRating");

            }
        }

        /// <summary>
        /// The date parts are plain auto-properties without change notification. When
        /// IsSetPublished is on, all three are passed as they are, so a null part still goes to the
        /// BookManager.
        /// </summary>
        public bool IsSetPublished { get; set; }

        public int? SelectedYear { get; set; }
        public int? SelectedMonth { get; set; }
        public int? SelectedDay { get; set; }

        #region TagPivot

        /// <summary>
        /// Starts true. SetParamtersBooks passes the negation of this flag to AddTags, so the
        /// default sends false.
        /// </summary>
        private bool isAddTags = true;

        public bool IsAddTags
        {
            get { return isAddTags; }
            set
            {
                isAddTags = value;
                RaisePropertyChanged("IsAddTags");
            }
        }

        #endregion
        #region AuthorPerspective   

        private bool isAddAuthors = true;

        public bool IsAddAuthors
        {
            get { return isAddAuthors; }
            set
            {
                isAddAuthors = value;
                RaisePropertyChanged("IsAddAuthors");
            }
        }

        /// <summary>
        /// Starts empty rather than null, which is what CanAddTag relies on. Replacing it through
        /// the setter with null disables AddTag.
        /// </summary>
        private ObservableCollection<Tag> selectedTags = new ObservableCollection<Tag>();

        public ObservableCollection<Tag> SelectedTags
        {
            get { return selectedTags; }
            set
            {
                selectedTags = value;
                RaisePropertyChanged("SelectedTags");
            }
        }

        private ObservableCollection<Author> selectedAuthors = new ObservableCollection<Author>();

        public ObservableCollection<Author> SelectedAuthors
        {
            get { return selectedAuthors; }
            set
            {
                selectedAuthors = value;
                RaisePropertyChanged("SelectedAuthors");
            }
        }

        #endregion

        #region GenrePivot

        /// <summary>
        /// Starts true. Its negation is the second argument to AddGenres.
        /// </summary>
        private bool isAddGenre = true;

        public bool IsAddGenre
        {
            get { return isAddGenre; }
            set
            {
                isAddGenre = value;
                RaisePropertyChanged("IsAddGenre");
            }
        }


        public string Language
        {
            get { return language;}
            set
            {
                language = value;
                RaisePropertyChanged("Language");
            }
        }
        public string Format
        {
            get { return fomat; }
            set
            {
                fomat = value;
                RaisePropertyChanged("Format");
            }

        }

        public string Custom1
        {
            get { return cutom1; }
            set
            {
                cutom1 = value;
                RaisePropertyChanged("Custom1");
            }
        }
        public string Custom2
        {
            get { return cutom2; }
            set
            {
                cutom2 = value;
                RaisePropertyChanged("Custom2");
            }
        }

        public string Custom3
        {
            get { return cutom3; }
            set
            {
                cutom3 = value;
                RaisePropertyChanged("Custom3");
            }
        }

        public string Custom4
        {
            get { return cutom4; }
            set
            {
                cutom4 = value;
                RaisePropertyChanged("Custom4");
            }
        }
        public string Custom5
        {
            get { return cutom5; }
            set
            {
                cutom5 = value;
                RaisePropertyChanged("Custom5");
            }
        }


        /// <summary>
        /// Each getter re-queries all synced books whenever it is read. Wrapping each value in an
        /// anonymous object gives it a named property matching the Custom field, and anonymous
        /// types compare by property value. Distinct therefore collapses repeats: books with custom
        /// values "A", "A" and null yield two entries, {A} and {null}.
        /// </summary>
        public IEnumerable Customs1
        {
            get { return entityService.SyncBooks.Select(b => new { Custom1 = b.Custom1 }).Distinct(); }
        }
        public IEnumerable Customs2
        {
            get { return entityService.SyncBooks.Select(b => new { Custom2 = b.Custom2 }).Distinct(); }
        }
        public IEnumerable Customs3
        {
            get { return entityService.SyncBooks.Select(b => new { Custom3 = b.Custom3 }).Distinct(); }
        }
        public IEnumerable Customs4
        {
            get { return entityService.SyncBooks.Select(b => new { Custom4 = b.Custom4 }).Distinct(); }
        }

        public IEnumerable Customs5
        {
            get { return entityService.SyncBooks.Select(b => new { Custom5 = b.Custom5 }).Distinct(); }
        }

        /// <summary>
        /// Like every IsSet flag, this decides alone whether SetParamtersBooks touches the matching
        /// field, and it adds one term to CanSet.
        /// </summary>
        private bool isSetGenre;

        public bool IsSetGenre
        {
            get { return isSetGenre; }
            set
            {
                isSetGenre = value;
                RaisePropertyChanged("IsSetGenre");
            }
        }

        /// <summary>
        /// Returns the entity service's synced collection directly, so the list reflects that
        /// collection each time it is read.
        /// </summary>
        public IEnumerable<Genre> Genres
        {
            get
            {
                return entityService.SyncGenres;
            }
        }
        private ObservableCollection<Genre> selectedGenres = new ObservableCollection<Genre>();


        public ObservableCollection<Genre> SelectedGenres
        {
            get { return selectedGenres; }
            set
            {
                selectedGenres = value;
                RaisePropertyChanged("SelectedGenres");
            }
        }

        #endregion

        #region PublisherPivot   


        private bool isSetPublisher;

        public bool IsSetPublisher
        {
            get { return isSetPublisher; }
            set
            {
                isSetPublisher = value;
                RaisePropertyChanged("IsSetPublisher");
            }
        }

        /// <summary>
        /// Also a live view of the service's synced publishers. The value is normally chosen
        /// through SelectPublisherMethod.
        /// </summary>
        public IEnumerable<Publisher> Publishers
        {
            get
            {
                return entityService.SyncPublishers;
            }
        }

        private Publisher selectedPublisher;

        public Publisher SelectedPublisher
        {
            get { return selectedPublisher; }
            set
            {
                selectedPublisher = value;
                RaisePropertyChanged("SelectedPublisher");
            }
        }

        #endregion
        #region SeriesPivot

        private bool isSetSeries;

        public bool IsSetSeries
        {
            get { return isSetSeries; }
            set
            {
                isSetSeries = value;
                RaisePropertyChanged("IsSetSeries");
            }
        }
        /// <summary>
        /// Reads the entity service's SyncSeriess collection unchanged.
        /// </summary>
        public IEnumerable<Series> Series
        {
            get
            {
                return entityService.SyncSeriess;

            }
        }

        private bool isSetAuthors;

        public bool IsSetAuthors
        {
            get { return isSetAuthors; }
            set
            {
                isSetAuthors = value;
                RaisePropertyChanged("IsSetAuthors");
            }
        }

        private bool isSetTags;

        public bool IsSetTags
        {
            get { return isSetTags; }
            set
            {
                isSetTags = value;
                RaisePropertyChanged("IsSetTags");
            }
        }

        private bool isSetRating;

        public bool IsSetRating
        {
            get { return isSetRating; }
            set
            {
                isSetRating = value;
                RaisePropertyChanged("IsSetRating");
            }
        }


        private bool isSetLanguage;

        public bool IsSetLanguage
        {
            get { return isSetLanguage; }
            set
            {
                isSetLanguage = value;
                RaisePropertyChanged("IsSetLanguage");
            }
        }

        private bool isSetFormat;

        public bool IsSetFormat
        {
            get { return isSetFormat; }
            set
            {
                isSetFormat = value;
                RaisePropertyChanged("IsSetFormat");
            }
        }

        private bool isSetCustom1;

        public bool IsSetCustom1
        {
            get { return isSetCustom1; }
            set
            {
                isSetCustom1 = value;
                RaisePropertyChanged("IsSetCustom1");
            }

        }

        private bool isSetCustom2;

        public bool IsSetCustom2
        {
            get { return isSetCustom2; }
            set
            {
                isSetCustom2 = value;
                RaisePropertyChanged("IsSetCustom2");
            }
        }

        private bool isSetCustom3;

        public bool IsSetCustom3
        {
            get { return isSetCustom3; }
            set
            {
                isSetCustom3 = value;
                RaisePropertyChanged("IsSetCustom3");
            }
        }

        private bool isSetCustom4;

        public bool IsSetCustom4
        {
            get { return isSetCustom4; }
            set
            {
                isSetCustom4 = value;
                RaisePropertyChanged("IsSetCustom4");
            }
        }

        private bool isSetCustom5;

        public bool IsSetCustom5
        {
            get { return isSetCustom5; }
            set
            {
                isSetCustom5 = value;
                RaisePropertyChanged("IsSetCustom5");
            }
        }
        /// <summary>
        /// Set by SelectSeriesMethod. When IsSetSeries is on, this value is passed to SetSeries
        /// even if it is still null.
        /// </summary>
        private Series selectedSeries;

        public Series SelectedSeries
        {
            get { return selectedSeries; }
            set
            {
                selectedSeries = value;
            RaisePropertyChanged("SelectedSeries");
            }
        }


        #endregion

        #endregion

        #region Commands

        private ICommand setcommand;

        /// <summary>
        /// Created in the constructor and bound to SetMethod, with CanSet as the enabling test.
        /// </summary>
        public ICommand SetCommand
        {
            get { return setcommand; }
            set
            {
                setcommand = value;
                RaisePropertyChanged("SetCommand");
            }
        }



        #region TagPivot

        private ICommand addTag;

        /// <summary>
        /// The inequality check stops a change notification when the same command instance is
        /// assigned again. The other command setters follow the same pattern.
        /// </summary>
        public ICommand AddTag
        {
            get { return addTag; }
            set
            {
                if (addTag != value)
                {
                    addTag = value;
                    RaisePropertyChanged("AddTag");
                }
            }
        }

        private ICommand deleteTag;

        public ICommand DeleteTag
        {
            get { return deleteTag; }
            set
            {
                if (deleteTag != value)
                {
                    deleteTag = value;
                    RaisePropertyChanged("DeleteTag");
                }
            }
        }

        /// <summary>
        /// Checks the backing field of SelectedTag, the item currently highlighted in the tag list.
        /// </summary>
        private bool CanDeleteTag()
        {
            return selectedTag != null;
        }

        private void DeleteTagMethod()
        {


            // Removes only the highlighted tag from the pending list. A tag that is not in the
            // list leaves the collection unchanged.
            SelectedTags.Remove(selectedTag);
        }

        /// <summary>
        /// Fails only if SelectedTags was set to null through its setter.
        /// </summary>
        private bool CanAddTag()
        {
            return SelectedTags != null;
        }

        /// <summary>
        /// Lets the user choose tags in the tag controller's dialog and merges them into the
        /// pending list. Nothing changes when that dialog returns false.
        /// </summary>
        private void AddTagMethod()
        {
            TagController controller = ApplicationController.Container.GetExportedValue<TagController>();
            if (controller.ShowDialog(View, true))
            {
                foreach (var tag in controller.SelectedItems)
                {
                    // Contains uses the Tag's equality, so picking a tag already in the list does
                    // not add it twice.
                    if (!SelectedTags.Contains(tag))
                    {
                        SelectedTags.Add(tag);
                    }
                }
            }


        }

        private Tag selectedTag;

        public Tag SelectedTag
        {
            get { return selectedTag; }
            set
            {
                selectedTag = value;
                RaisePropertyChanged("SelectedTag");
            }
        }

        #endregion



        #region AuthorPerspective

        private ICommand addauthor;

        public ICommand AddAuthor
        {
            get { return addauthor; }
            set
            {
                if (addauthor != value)
                {
                    addauthor = value;
                    RaisePropertyChanged("AddAuthor");
                }
            }
        }

        private ICommand deleteauthor;

        public ICommand DeleteAuthor
        {
            get { return deleteauthor; }
            set
            {
                if (deleteauthor != value)
                {
                    deleteauthor = value;
                    RaisePropertyChanged("DeleteAuthor");
                }
            }
        }

 
        /// <summary>
        /// Tests the SelectedAuthor property, which returns the same backing field that
        /// DeleteAuthorMethod removes.
        /// </summary>
        private bool CanDeleteAuthor()
        {
            return SelectedAuthor != null;
        }

        private void DeleteAuthorMethod()
        {

            SelectedAuthors.Remove(selectedAuthor);
        }

        private bool CanAddAuthor()
        {
            return SelectedAuthors != null;
        }

        /// <summary>
        /// Same flow as AddTagMethod: merges every author chosen in the author dialog, skipping any
        /// already in SelectedAuthors.
        /// </summary>
        private void AddAuthorMethod()
        {
            AuthorController controller = ApplicationController.Container.GetExportedValue<AuthorController>();
            if (controller.ShowDialog(View, true))
            {
                foreach (var author in controller.SelectedItems)
                {
                    if (!SelectedAuthors.Contains(author))
                    {
                        SelectedAuthors.Add(author);
                    }
                }
            }

        }

        private Author selectedAuthor;

        public Author SelectedAuthor
        {
            get { return selectedAuthor; }
            set
            {
                selectedAuthor = value;
                RaisePropertyChanged("SelectedAuthor");
            }
        }


        #endregion


        #region GenrePivot

        private ICommand addGenre;

        public ICommand AddGenre
        {
            get { return addGenre; }
            set
            {
                if (addGenre != value)
                {
                    addGenre = value;
                    RaisePropertyChanged("AddGenre");
                }
            }
        }

        private ICommand deleteGenre;

        public ICommand DeleteGenre
        {
            get { return deleteGenre; }
            set
            {
                if (deleteGenre != value)
                {
                    deleteGenre = value;
                    RaisePropertyChanged("DeleteGenre");
                }
            }
        }

    
        /// <summary>
        /// Enables deletion only while a genre in the pending list is highlighted.
        /// </summary>
        private bool CanDeleteGenre()
        {
            return SelectedGenre != null;
        }

        private void DeleteGenreMethod()
        {

            SelectedGenres.Remove(SelectedGenre);
        }

        private bool CanAddGenre()
        {
            return SelectedGenres != null;
        }

        /// <summary>
        /// Unlike tags and authors, the genre dialog contributes its single SelectedItem, so each
        /// run adds at most one genre.
        /// </summary>
        private void AddGenreMethod()
        {
            GenreController controller = ApplicationController.Container.GetExportedValue<GenreController>();
            if (controller.ShowDialog(View, true))
            {
                if (!SelectedGenres.Contains(controller.SelectedItem))
                {
                    SelectedGenres.Add(controller.SelectedItem);
                }
            }
        }



        private Genre selectedGenre;

        public Genre SelectedGenre
        {
            get { return selectedGenre; }
            set
            {
                selectedGenre = value;
                RaisePropertyChanged("SelectedGenre");
            }
        }

        #endregion

        #region PublisherPivot 
        private ICommand selectpublisher;

        public ICommand SelectPublisher
        {
            get { return selectpublisher; }
            set
            {
                if (selectpublisher != value)
                {
                    selectpublisher = value;
                    RaisePropertyChanged("SelectPublisher");
                }
            }
        }

        /// <summary>
        /// Replaces SelectedPublisher with the dialog's choice only when the dialog returns true.
        /// Cancelling keeps the previous publisher.
        /// </summary>
        private void SelectPublisherMethod()
        {
            var controller =
                ApplicationController.Container.GetExportedValue<PublisherController>();

            if (controller.ShowDialog(View, true))
            {
                SelectedPublisher = controller.SelectedItem;
            }

        }

        private ICommand resetpublisher;

        public ICommand ResetPublisher
        {
            get { return resetpublisher; }
            set
            {
                if (resetpublisher != value)
                {
                    resetpublisher = value;
                    RaisePropertyChanged("ResetPublisher");
                }
            }
        }

        private bool CanResetPublisher()
        {
            return SelectedPublisher != null;
        }

        private void ResetPublisherMethod()
        {
            SelectedPublisher = null;
        }


        #endregion



        #region SeriesPivot

        private ICommand selectseries;

        public ICommand SelectSeries
        {
            get { return selectseries; }
            set
            {
                if (selectseries != value)
                {
                    selectseries = value;
                    RaisePropertyChanged("SelectSeries");
                }
            }
        }
        /// <summary>
        /// Same as SelectPublisherMethod for series. A cancelled dialog leaves SelectedSeries
        /// unchanged.
        /// </summary>
        private void SelectSeriesMethod()
        {
            var controller =
                ApplicationController.Container.GetExportedValue<SeriesController>();
            if (controller.ShowDialog(View, true))
            {
                SelectedSeries = controller.SelectedItem;
            }


        }
        private ICommand resetseries;

        public ICommand ResetSeries
        {
            get { return resetseries; }
            set
            {
                if (resetseries != value)
                {
                    resetseries = value;
                    RaisePropertyChanged("ResetSeries");
                }
            }
        }

        private bool CanResetSeries()
        {
            return SelectedSeries != null;
        }

        private void ResetSeriesMethod()
        {
            SelectedSeries = null;
        }
        #endregion



        #region SetMethod
        /// <summary>
        /// Non-null only while SetMethod's progress dialog is open. SetParamtersBooks reads its
        /// Maximum, Worker, Text and IsIndeterminate members, so that method must not run outside
        /// this window.
        /// </summary>
        private ProgressViewModel viewmodel;

        /// <summary>
        /// Hands SetParamtersBooks to a fresh progress view model as its work and shows the dialog
        /// modally over this one. No further action runs on completion.
        /// </summary>
        public void SetMethod()
        {
            Action action = this.SetParamtersBooks;


            // The completion action does nothing. Saving already happens at the end of
            // SetParamtersBooks.
            Action completeAction = () =>
            {
            };
            viewmodel = ApplicationController.Container.GetExportedValue<ProgressViewModel>();
            viewmodel.DoWork = action;
            viewmodel.CompleteWork = completeAction;

            viewmodel.Text = Strings.Processingddd;

            // The field is assigned before this call, so the work action can reach the progress
            // view model while the dialog is open.
            viewmodel.ShowDialog(ViewCore);
            // Cleared once the dialog returns, so a later call to SetParamtersBooks would find no
            // progress view model.
            viewmodel = null;


        }

        /// <summary>
        /// True if any of the fourteen IsSet flags is on. With every flag off there is nothing to
        /// apply, and the command stays disabled.
        /// </summary>
        public bool CanSet()
        {
            return IsSetGenre ||
               IsSetPublisher || IsSetSeries || IsSetTags || IsSetAuthors || IsSetLanguage || IsSetFormat || IsSetCustom1 || IsSetCustom2 || IsSetCustom3 || IsSetCustom4 || IsSetCustom5 || IsSetPublished || IsSetRating;


        }



        #region SyncParams

        /// <summary>
        /// Looked up from the BookController on every read rather than captured when the dialog
        /// opens.
        /// </summary>
        public IEnumerable<Book> SelectedBooks => ApplicationController.Container.GetExportedValue<BookController>().SelectedBooks;

        /// <summary>
        /// Both lists come straight from the books repository's available values.
        /// </summary>
        public List<string> Languages => entityService.BooksRepository.AvailableLanguages;

        public List<string> Formats => entityService.BooksRepository.AvailableFormats;
        #endregion
        /// <summary>
        ///     Applies the chosen parameters to the selected books and saves them
        /// </summary>
        private void SetParamtersBooks()
        {


            // work on a duplicate collection
            var ebooks = SelectedBooks.ToList(); // working copy
            // Maximum equals the number of books in the working copy. For three books it is 3, and
            // the progress reports below carry 0, 1 and 2.
            viewmodel.Maximum = ebooks.Count();
            int i = 0;
            foreach (var ebook in ebooks)
            {

                // Checked before each book, so a book already being processed is finished before a
                // cancel takes effect. After the loop ends, the save step below still runs.
                if (viewmodel.Worker.CancellationPending)
                {
                    break;
                }
                // A new BookManager wraps each book. Only setters whose IsSet flag is on are
                // called, so unticked fields keep their current values.
                var bm = new BookManager(ebook);
                if (IsSetRating) bm.SetRating(SelectedRating);
                // The year, month and day are applied together under one flag and cannot be set
                // separately.
                if (IsSetPublished)
                {
                    bm.SetYear(SelectedYear);
                    bm.SetMonth(SelectedMonth);
                    bm.SetDay(SelectedDay);
                }

                if (IsSetPublisher)
                    bm.SetPublisher(SelectedPublisher);
                if (IsSetSeries)
                    bm.SetSeries(SelectedSeries);
                if (IsSetFormat)
                    bm.SetFormat(Format);
                if (IsSetCustom1)
                    bm.SetCustom1(Custom1);
                if (IsSetCustom2)
                    bm.SetCustom2(Custom2);
                if (IsSetCustom3)
                    bm.SetCustom3(Custom3);
                if (IsSetCustom4)
                    bm.SetCustom4(Custom4);
                if (IsSetCustom5)
                    bm.SetCustom5(Custom5);

                if (IsSetLanguage)
                    bm.SetLanguage(Language);
                if (IsSetGenre)
                {

                    // The second argument is the inverse of IsAddGenre, so with the default
                    // IsAddGenre = true it is false. AddAuthors and AddTags below get their flags
                    // the same way.
                    bm.AddGenres(SelectedGenres,IsAddGenre==false);

                }

                if (IsSetAuthors)
                {
                    // Authors and tags are passed as new lists built from the observable
                    // collections for each book. Genres are passed as the collection itself.
                    bm.AddAuthors(SelectedAuthors.ToList(), IsAddAuthors == false);
                }
                if (IsSetTags)
                {
                    bm.AddTags(SelectedTags.ToList(), IsAddTags == false);
                    
                }
                // Reports 0 percent with the zero-based index of the finished book as user state.
                // The counter is incremented after the report, so the first report carries 0.
                viewmodel.Worker.ReportProgress(0, i);
                i++;


            }



            // Switches the bar to indeterminate for the save, which gives no per-book progress.
            viewmodel.IsIndeterminate = true;
            viewmodel.Text = Strings.Savingddd;
            // When authors, tags or genres were changed, everything is saved through the entity
            // controller. Otherwise only the working copy of books goes to the repository's bulk
            // update.
            if (IsSetAuthors||IsSetTags||IsSetGenre)
            {
                ApplicationController.Container.GetExportedValue<IEntityController>().Save();
            }
            else
            {
                // Every book in the working copy is passed, including any left unprocessed after a
                // cancel.
                ApplicationController.Container.GetExportedValue<IEntityService>().BooksRepository.BulkUpdateBook(ebooks, null);
            }
        }

        #endregion
        #endregion

        #region Methods

        /// <summary>
        ///     Return Focus to the First Control on view!
        /// </summary>
        public void Focus()
        {
            this.ViewCore.FocusFirstControl();
        }

        /// <summary>
        ///     Shows the dialog as a modal dialog with the specified owner and returns the result.
        /// </summary>
        /// <param name="owner">The top-level window that owns the modal dialog box.</param>
        /// <returns></returns>
        public bool ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
            // ViewCore.ShowDialog returns before this line is reached, so the value is whatever
            // OKHandler left: true after OK, false after any other close.
            return this.dialogResult;
        }

        /// <summary>
        /// The result is recorded before the view closes, so ShowDialog reads true once the window
        /// is gone.
        /// </summary>
        private void OKHandler()
        {
            this.dialogResult = true;
            this.ViewCore.Close();
        }

        /// <summary>
        /// Always true. OK is enabled in every state.
        /// </summary>
        private bool CanOK()
        {
            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the command built in the constructor. It has no setter, unlike the other command
        /// properties.
        /// </summary>
        public ICommand OkCommand
        {
            get { return this.okCommand; }
        }

        #endregion        
    }

}
