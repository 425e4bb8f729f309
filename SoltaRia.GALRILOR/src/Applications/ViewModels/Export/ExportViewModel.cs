/*
 * Drives a modal export wizard that writes books to an XML file, a templated text file or a CSV
 * file. The wizard's pages sit in WizardStack, which starts as the start page and the scan
 * progress page; choosing a format inserts that format's page at index 1, and Next and Back move
 * CurrentStep through the stack. Leaving a format page starts the matching export on a background
 * task, which reads ExportedBooks, updates Progress and SubText per book, and stops early when cts
 * is cancelled by Break or by closing the window. The CSV page keeps two column lists, CsvTemplate
 * and SelectedCsvTemplate, and SetLeft and SetRight move the selected columns between them.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Waf.Applications.Services;
using System.Windows.Input;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Export;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.RTF;
using SoltaRia.GALRILOR.Applications.Services;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.Common;
using SoltaRia.Common.Script;
using DelegateCommand = SoltaRia.Common.DelegateCommand;
using SoltaRia.GALRILOR.Applications.Import.CSV;
using SoltaRia.GALRILOR.Domain;

#endregion

namespace SoltaRia.GALRILOR.Applications.ViewModels.Export
{
    using Resources = SoltaRia.GALRILOR.Resources.Strings;
    /// <summary>
    ///     Export View
    /// </summary>
    [Export(typeof (ExportViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExportViewModel : ViewModel<IExportWindow>
    {
        private IView activeView;
        /// <summary>
        /// Stays false until NextMethod finishes an export run, and ShowDialog returns it once the
        /// window closes.
        /// </summary>
        private bool dialogResult;
        private readonly IEntityService entityService;
        private readonly IUserSettingsService settingService;

        /// <summary>
        /// Builds every command first, then seeds the wizard with the start page and the scan
        /// progress page, so a format page inserted later at index 1 lands between them.
        /// CurrentStep keeps its default of 0, which matches ActiveView being WizardStack[0].
        /// </summary>
        [ImportingConstructor]
        public ExportViewModel(IExportWindow view, IEntityService entityService, IUserSettingsService settingService)
            : base(view)
        {
            this.entityService = entityService;
            this.settingService = settingService;
            // The help service is resolved from the container on each click, and it is passed
            // whichever wizard page is active at that moment.
            Help = new DelegateCommand(() => ApplicationController.Container.GetExportedValue<IHelpService>().OpenHelp(ActiveView));

            ExportXml = new DelegateCommand(ExportXmlMethod);
            ExportText = new DelegateCommand(ExportTextMethod);
            ExportCvs = new DelegateCommand(ExportCvsMethod);
            Browse = new DelegateCommand(BrowseMethod);
            // Commands built with a can-execute delegate are re-queried through UpdateButtons, so
            // that method must list each of them whose answer depends on ActiveView or IsBusy.
            Preview = new DelegateCommand(PreviewMethod, CanPreview);
            Break = new DelegateCommand(BreakMethod, CanBreak);

            Next = new DelegateCommand(NextMethod, CanNext);

            Back = new DelegateCommand(BackMethod, CanBack);

            SelectionLeftChangedCommand = new DelegateCommand<IEnumerable>(SelectionLeftChanged);
            SelectionRightChangedCommand = new DelegateCommand<IEnumerable>(SelectionRightChanged);

            SetLeft = new DelegateCommand(SetLeftMethod, CanSetLeft);
            SetRight = new DelegateCommand(SetRightMethod, CanSetRight);

            // The order here is what the index arithmetic in NextMethod and BackMethod relies on:
            // the start page at 0, then after a format page is inserted at 1, the progress page at
            // 2.
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IExportStartView>());
            WizardStack.Add(ApplicationController.Container.GetExportedValue<IScanProgressView>());

            ActiveView = WizardStack[0];
            // Closing the window cancels any running export through BreakMethod, so the background
            // loop stops at its next book instead of running on after the window is gone.
            view.Closing += View_Closing;

        }

        /// <summary>
        /// SetRight is enabled only while SelectedLeft has at least one column in it.
        /// </summary>
        private bool CanSetRight()
        {
            return SelectedLeft.Any();
        }

        /// <summary>
        /// Hands the columns in SelectedLeft to CsvTemplate.InsertToStartRange and then removes
        /// those same columns from SelectedCsvTemplate, so they end up out of the export and back
        /// in the template list.
        /// </summary>
        private void SetRightMethod()
        {
            CsvTemplate.InsertToStartRange(SelectedLeft);
            SelectedCsvTemplate.RemoveRange(SelectedLeft);
        }

        /// <summary>
        /// SetLeft is enabled only while SelectedRight has at least one column in it.
        /// </summary>
        private bool CanSetLeft()
        {
            return SelectedRight.Any();
        }

        /// <summary>
        /// Appends the columns in SelectedRight to the end of SelectedCsvTemplate and then removes
        /// them from CsvTemplate. Since CreateHeader and CreateDataRecord walk SelectedCsvTemplate
        /// in order, columns added later come later in the file.
        /// </summary>
        private void SetLeftMethod()
        {
            SelectedCsvTemplate.AddRange(SelectedRight);
            CsvTemplate.RemoveRange(SelectedRight);
        }

        public ICommand SetRight { get; set; }
        public ICommand SetLeft { get; set; }

        /// <summary>
        /// A null list is ignored and the previous selection is kept. Otherwise the selection is
        /// replaced outright, not merged.
        /// </summary>
        private void SelectionRightChanged(IEnumerable list)
        {
            if (list == null) return;

            SelectedRight.Clear();
            // Cast throws if an item is not a CsvColumn. Distinct drops repeats and the Where
            // drops nulls, so a selection of [a, a, null] becomes [a].
            var books = list.Cast<CsvColumn>().Distinct().Where(b => b != null).ToList();
            SelectedRight.AddRange(books);
        }
        /// <summary>
        /// Same rules as SelectionRightChanged, applied to SelectedLeft: null is ignored, and
        /// otherwise the contents are replaced with the distinct, non-null columns.
        /// </summary>
        private void SelectionLeftChanged(IEnumerable list)
        {
            if (list == null) return;

            SelectedLeft.Clear();
            var books = list.Cast<CsvColumn>().Distinct().Where(b => b != null).ToList();
            SelectedLeft.AddRange(books);
        }

        /// <summary>
        ///     Command to change selected item
        /// </summary>
        public ICommand SelectionRightChangedCommand { get; set; }
        public ICommand SelectionLeftChangedCommand { get; set; }
        public ICommand Help { get; set; }
        /// <summary>
        /// SelectedLeft and SelectedRight hold only the current selections. SetRight and SetLeft
        /// read them to decide which columns move and whether they may run.
        /// </summary>
        public ObservableCollection<CsvColumn> SelectedLeft { get; set; } = new ObservableCollection<CsvColumn>();
        public ObservableCollection<CsvColumn> SelectedRight { get; set; } = new ObservableCollection<CsvColumn>();

        private void View_Closing(object sender, CancelEventArgs e)
        {
            BreakMethod();
        }

        /// <summary>
        ///     Break
        /// </summary>
        public DelegateCommand Break { get; set; }

        /// <summary>
        ///     Can Break
        /// </summary>
        /// <returns></returns>
        private bool CanBreak()
        {
            // Break is enabled only while an export is running; NextMethod sets IsBusy around the
            // task and calls UpdateButtons so the button follows.
            return IsBusy;
        }

        /// <summary>
        ///     Break method
        /// </summary>
        private void BreakMethod()
        {
            // Only signals the token. The export loops check IsCancellationRequested once per
            // book, so whatever was gathered before the check is still written out.
            cts.Cancel(false);
        }


        /// <summary>
        ///     Preview
        /// </summary>
        public DelegateCommand Preview { get; set; }

        /// <summary>
        /// Re-queries the four commands whose can-execute depends on ActiveView or IsBusy. Call it
        /// after any change to either, or the buttons keep their old state.
        /// </summary>
        private void UpdateButtons()
        {
            Next.RaiseCanExecuteChanged();
            Back.RaiseCanExecuteChanged();
            Preview.RaiseCanExecuteChanged();
            Break.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///     Can Back
        /// </summary>
        /// <returns></returns>
        private bool CanBack()
        {
            // Back is disabled only on the start page; on the format page and on the progress page
            // it is enabled.
            return !(ActiveView is IExportStartView);
        }

        /// <summary>
        ///     Can Next
        /// </summary>
        /// <returns></returns>
        private bool CanNext()
        {
            // On a format page Next is enabled only once that format's target path is set. On the
            // start and progress pages it falls through to false.
            if (ActiveView is IExportXmlView)
                return !string.IsNullOrEmpty(XmlFolder);
            if (ActiveView is IExportTextView)
                return !string.IsNullOrEmpty(TextFile);
            if (ActiveView is IExportCvsView)
                return !string.IsNullOrEmpty(CsvFile);
            return false;
        }

        /// <summary>
        ///     Next command
        /// </summary>
        public DelegateCommand Next { get; set; }


        /// <summary>
        /// Asks the question service for a path that matches the active page's format. Whatever the
        /// service returns replaces the stored path, and UpdateButtons then lets CanNext judge the
        /// new value.
        /// </summary>
        private void BrowseMethod()
        {
            if (ActiveView is IExportXmlView)
                XmlFolder = ApplicationController.Container.GetExportedValue<IQuestionService>().SelectXMLFile();
            if (ActiveView is IExportTextView)
                TextFile = ApplicationController.Container.GetExportedValue<IQuestionService>().SelectTXTFile();
            if (ActiveView is IExportCvsView)
                CsvFile = ApplicationController.Container.GetExportedValue<IQuestionService>().SelectCSVFile();
            UpdateButtons();
        }

        /// <summary>
        /// Defaults to true, so ExportedBooks covers every synced book unless the user switches to
        /// the selection.
        /// </summary>
        private bool isAllBooks = true;

        public bool IsAllBooks {
            get { return isAllBooks; }
            set
            {
                isAllBooks = value;
                RaisePropertyChanged("IsAllBooks");
            }
        }


        /// <summary>
        /// Each format command inserts its page at index 1, between the start page and the progress
        /// page, and then steps forward onto it with NextMethod. BackMethod removes it again so
        /// another format can be chosen.
        /// </summary>
        private void ExportCvsMethod()
        {
            WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<IExportCvsView>());
            NextMethod();
        }

        private void ExportTextMethod()
        {
            WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<IExportTextView>());
            NextMethod();
        }

        /// <summary>
        ///     Export books to XML format
        /// </summary>
        private async void ExportXmlMethod()
        {
            WizardStack.Insert(1, ApplicationController.Container.GetExportedValue<IExportXmlView>());
            NextMethod();
        }

        /// <summary>
        /// When leaving a format page, the inserted page is taken out first. For example, from the
        /// XML page at step 1 the stack goes back to [start, progress], CurrentStep becomes 0, and
        /// ActiveView becomes the start page.
        /// </summary>
        private void BackMethod()
        {
            if (ActiveView is IExportView)
            {
                WizardStack.RemoveAt(1);
            }
            // The step is decremented before it is used as an index, so ActiveView is set to the
            // page before the one being left.
            CurrentStep--;
            ActiveView = WizardStack[CurrentStep];
            UpdateButtons();
        }

        /// <summary>
        /// Advances one page, and if the page just left was an IExportView, runs the matching
        /// export on a background task and awaits it. Starting from the start page, step 0 becomes
        /// 1 and shows the format page; pressing Next there makes step 2, shows the progress page,
        /// and starts the export for WizardStack[1].
        /// </summary>
        private async void NextMethod()
        {
            CurrentStep++;
            // ActiveView still holds the page being left at this point, so the Next button is
            // relabelled exactly when moving off the start page.
            if (ActiveView is IExportStartView)
            {
                NextButtonText = Resources.Export;
            }

            ActiveView = WizardStack[CurrentStep];
            UpdateButtons();

            // WizardStack[CurrentStep - 1] is the page just left, which is why the export is
            // chosen after ActiveView has already moved on.
            if (WizardStack[CurrentStep - 1] is IExportView)
            {
                // A fresh token source is made for each run, so a Break from an earlier run does
                // not cancel this one.
                cts = new CancellationTokenSource();
                IsBusy = true;
                UpdateButtons();
                Text = Resources.Exportingddd;
                // ExportedBooks builds a new list on each read. Maximum comes from this read,
                // while the export method loops over a list it reads again itself.
                Maximum = ExportedBooks.Count;
                // Progress is reset here, and the export methods number books as Progress + 1, so
                // numbering starts at 1 on each run.
                Progress = 0;

                if (WizardStack[CurrentStep - 1] is IExportXmlView)
                {
                    await Task.Factory.StartNew(XmlExport);
                }
                else if (WizardStack[CurrentStep - 1] is IExportTextView)
                {
                    await Task.Factory.StartNew(TextExport);
                }
                else if (WizardStack[CurrentStep - 1] is IExportCvsView)
                {
                    await Task.Factory.StartNew(CsvExport);
                }

                // Runs whether the export finished, was cancelled or failed inside the task, since
                // each export method catches its own exceptions. The message then reports Progress,
                // the number of books the run got through.
                SubText = string.Empty;
                Text = string.Format(Resources.ExportComplete, Progress);
                IsBusy = false;
                UpdateButtons();
                // Set after every run, including a cancelled one, so ShowDialog reports true once
                // any export has been started.
                dialogResult = true;
            }
        }

        public List<Book> ExportedBooks
        {
            // When IsAllBooks is false, the list comes from the BookController's SelectedBooks,
            // resolved from the container at the moment of the read.
            get { return IsAllBooks ? entityService.SyncBooks.ToList() : ApplicationController.Container.GetExportedValue<BookController>().SelectedBooks.ToList(); }
        }

        /// <summary>
        /// Builds all lines in memory and then writes them in one call, so a cancelled run still
        /// writes the lines made so far. Any failure is logged when a logger exists and shown
        /// through ApplicationController.ShowError, and is not rethrown into NextMethod.
        /// </summary>
        private void TextExport()
        {
            try
            {
                var strings = TextExportLines();

                File.WriteAllLines(TextFile, strings);
            }
            catch (Exception ex)
            {
                if (Log.Logger != null)
                {
                    Log.Logger.Error(ex);
                }
                ApplicationController.ShowError(ex);
            }
        }

        /// <summary>
        /// Each book gives one line from CreateLine, numbered Progress + 1. With three books the
        /// lines get numbers 1, 2 and 3, and SubText is formatted with 1, 2 and 3 against Maximum.
        /// </summary>
        private List<string> TextExportLines()
        {
            var result = new List<string>();
            foreach (var book in ExportedBooks)
            {
                // Cancellation is checked before each book, so the book in progress when Break is
                // pressed is still finished.
                if (cts.IsCancellationRequested)
                    break;
                result.Add(CreateLine(book, Progress + 1));
                SubText = string.Format(Resources.ExportingFormat, Progress + 1, Maximum);
                Progress++;
            }
            return result;
        }

        /// <summary>
        /// Fills an XMLListBooks from ExportedBooks and serializes it with XmlSerializer into a
        /// StreamWriter opened on the XmlFolder path. After a cancel, the books converted so far
        /// are still serialized.
        /// </summary>
        private void XmlExport()
        {
            try
            {
                using (TextWriter writer = new StreamWriter(XmlFolder))
                {
                    // The inner catch logs and rethrows, and the finally closes the writer. The
                    // outer catch then logs again and shows the error, so failures end there
                    // instead of in NextMethod.
                    try
                    {
                        var xmlBookList = new XMLListBooks();

                        foreach (var book in ExportedBooks)
                        {
                            if (cts.IsCancellationRequested)
                                break;
                            SubText = string.Format(Resources.ExportingFormat, Progress + 1, Maximum);
                            xmlBookList.Add(Convert(book));
                            Progress++;
                        }

                        var serializer = new System.Xml.Serialization.XmlSerializer(xmlBookList.GetType());
                        serializer.Serialize(writer, xmlBookList);
                    }
                    catch (Exception ex)
                    {
                        if (Log.Logger != null)
                        {
                            Log.Logger.Error(ex);
                        }
                        throw;
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.Logger != null)
                {
                    Log.Logger.Error(ex);
                }
                ApplicationController.ShowError(ex);
            }
        }

        /// <summary>
        /// Maps one Book field by field onto an XMLBook. Null references become empty strings or
        /// are skipped, so a book with no publisher, series or dimensions still converts.
        /// </summary>
        private XMLBook Convert(Book book)
        {
            var xmlBook = new XMLBook();
            xmlBook.Book_Id = book.BookId.ToString();
            xmlBook.Title = book.Title;
            xmlBook.Subtitle = book.SubTitle;
            var xmlGenres = new XMLGenres();
            // Null entries in Genres, Tags and Authors are skipped, so an XML list can be shorter
            // than the source collection.
            foreach (var genre in book.Genres)
            {
                if (genre != null)
                    xmlGenres.Add(genre.Name);
            }
            xmlBook.Genres = xmlGenres;
            xmlBook.Publisher = book.Publisher != null ? book.Publisher.Name : string.Empty;
            xmlBook.Series = book.Series != null ? book.Series.Name : string.Empty;
            xmlBook.Pages = book.Pages.ToString();
            xmlBook.Language = book.Language;
            xmlBook.Isbn_10 = book.ISBN10;
            xmlBook.Isbn_13 = book.ISBN13;
            xmlBook.Paperback = book.Format;
            xmlBook.Edition = book.Edition;
            // Nullable dimensions with no value become empty strings and are not written as "0".
            xmlBook.Length = book.Lenght.HasValue ? book.Lenght.ToString() : string.Empty;
            xmlBook.Width = book.Width.HasValue ? book.Width.ToString() : string.Empty;
            xmlBook.Height = book.Height.HasValue ? book.Height.ToString() : string.Empty;
            xmlBook.Weight = book.Weight;
            xmlBook.Price = book.Price;
            xmlBook.Description = book.Description;
            xmlBook.Toc = book.TOC;
            xmlBook.Front_cover = book.FrontCoverLocation;
            xmlBook.Back_cover = book.BackCoverLocation;
            var xmlBookFiles = new XMLBookFiles();
            foreach (var file in book.BookFiles)
            {
                xmlBookFiles.Add(file.BookLocation);
            }
            xmlBook.BookFiles = xmlBookFiles;
            // A missing rating is written as 0, so "no rating" and a rating of 0 look the same in
            // the XML.
            xmlBook.Rating = book.Rating ?? 0;
            xmlBook.Web_links = book.Link;
            xmlBook.Thumbs = book.Thumb;
            // Dates use the current culture's long date and long time patterns, joined by one
            // space; with no value the field is an empty string.
            xmlBook.Date = book.PublishDate.HasValue
                ? book.PublishDate.Value.ToLongDateString() + " " + book.PublishDate.Value.ToLongTimeString()
                : string.Empty;
            xmlBook.Date_Add = book.DateAdd.HasValue
                ? book.DateAdd.Value.ToLongDateString() + " " + book.DateAdd.Value.ToLongTimeString()
                : string.Empty;

            var xmlTags = new XMLTags();
            foreach (var tag in book.Tags)
            {
                if (tag != null)
                    xmlTags.Add(tag.Name);
            }
            xmlBook.Tags = xmlTags;
            var xmlAuthors = new XMLAuthors();
            foreach (var author in book.Authors)
            {
                if (author != null)
                    xmlAuthors.Add(author.Name);
            }
            xmlBook.Authors = xmlAuthors;

            xmlBook.ASIN = book.ASIN;
            xmlBook.GoogleID = book.GoogleID;
            xmlBook.LCCN = book.LCCN;
            xmlBook.LcCall = book.LcCall;
            xmlBook.Dewey = book.Dewey;
            return xmlBook;
        }


        /// <summary>
        /// Reads and writes straight through to settingService.TextExportTemplate, so the template
        /// is kept by the settings service and not by this view model.
        /// </summary>
        public string SelectedTemplate
        {
            get { return settingService.TextExportTemplate; }
            set
            {
                settingService.TextExportTemplate = value;
                RaisePropertyChanged("SelectedTemplate");
            }
        }

        private string previewText;

        public string PreviewText
        {
            get { return previewText; }
            set
            {
                previewText = value;
                RaisePropertyChanged("PreviewText");
            }
        }

        /// <summary>
        /// Renders at most the first 20 books with the current template. A book whose line throws
        /// is skipped without using up a number: if the second book fails, the third is shown as
        /// number 2.
        /// </summary>
        private void PreviewMethod()
        {
            var builder = new StringBuilder();
            var i = 1;
            foreach (var book in ExportedBooks.Take(20))
            {
                try
                {
                    // Append and AppendLine come before i++, so a throw from CreateLine leaves i
                    // unchanged.
                    builder.Append(CreateLine(book, i));
                    builder.AppendLine();
                    i++;
                }
                catch
                {
                }
            }
            PreviewText = builder.ToString();
        }


        private bool CanPreview()
        {
            // Preview is enabled only on the text format page, which is the only page that uses
            // SelectedTemplate.
            return ActiveView is IExportTextView;
        }


        /// <summary>
        /// Replaces each known placeholder in the template with the book's value, one Replace per
        /// token. A StringBuilder.Replace with a null value removes the token. Example: the
        /// template "&lt;Number&gt;. &lt;Title&gt; (&lt;Year&gt;)" with i = 3, title "Dune" and
        /// Year 1965 gives "3. Dune (1965)".
        /// </summary>
        private string CreateLine(Book book, int i)
        {
            var templateBuilder = new StringBuilder();
            templateBuilder.Append(SelectedTemplate);
            templateBuilder.Replace("<Title>", book.Title);
            templateBuilder.Replace("<Publisher>",
                book.Publisher != null ? book.Publisher.Name : string.Empty);
            templateBuilder.Replace("<Genre>", book.GenresToString());
            templateBuilder.Replace("<Series>", book.Series != null ? book.Series.Name : string.Empty);
            // IssueNumber and Number always give text, so their tokens never vanish even when the
            // value is zero.
            templateBuilder.Replace("<Issue Number>", book.IssueNumber.ToString());
            templateBuilder.Replace("<Edition>", book.Edition);
            templateBuilder.Replace("<Lang>", book.Language);
            templateBuilder.Replace("<ISBN-10>", book.ISBN10);
            templateBuilder.Replace("<ISBN-13>", book.ISBN13);
            templateBuilder.Replace("<Subtitle>", book.SubTitle);
            templateBuilder.Replace("<Number>", i.ToString());
            templateBuilder.Replace("<Files>", book.GetBookFilesLine());
            // A Year of 0 removes the <Year> token and writes nothing, so "(<Year>)" becomes "()".
            return templateBuilder.Replace("<Author>", BookExtension.GetBookAuthor(book)).Replace(
                "<Year>",
                book.Year != 0
                    ? book.Year.ToString()
                    : string.Empty).ToString();
        }

        private ObservableCollection<CsvColumn> csvTemplate;

        public ObservableCollection<CsvColumn> CsvTemplate
        {
            // Built on first read as a new collection filled from BooksParameters.CsvTemplate.
            // SetLeft and SetRight then change this collection and leave that source list alone.
            get { return csvTemplate ?? (csvTemplate = new ObservableCollection<CsvColumn>(BooksParameters.CsvTemplate)); }
        }


        /// <summary>
        ///     Columns selected for the CSV export
        /// </summary>
        public ObservableCollection<CsvColumn> SelectedCsvTemplate { get; set; } = new ObservableCollection<CsvColumn>();
        
        private string separateChar = ",";

        public string SeparateChar
        {
            get { return separateChar; }
            set
            {
                separateChar = value;
                RaisePropertyChanged("SeparateChar");
            }
        }

        /// <summary>
        /// Writes one header row and then one row per book, with every row built from
        /// SelectedCsvTemplate in the same order. Rows are separated by "\r". After a cancel, the
        /// rows already written stay in the file.
        /// </summary>
        private void CsvExport()
        {
            try
            {
                using (var csv = new CsvWriter(CsvFile))
                {
                    csv.NewLine = "\r";
                    // System.Convert.ToChar on a string needs exactly one character, so a
                    // delimiter or qualifier setting of any other length throws here. The catch
                    // below then reports it, and nothing after the header is written.
                    csv.ValueSeparator = System.Convert.ToChar(GetDelimiter());
                    csv.ValueDelimiter = System.Convert.ToChar(GetTextQualifier());
                    csv.WriteHeaderRecord(CreateHeader());
                    foreach (var book in ExportedBooks)
                    {
                        // Checked before each book, as in the other exports. Progress therefore
                        // ends as the number of rows written, and NextMethod puts that number in
                        // its completion message.
                        if (cts.IsCancellationRequested)
                            break;
                        SubText = string.Format(Resources.ExportingFormat, Progress + 1, Maximum);
                        csv.WriteDataRecord(CreateDataRecord(book, Progress + 1));
                        Progress++;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.Logger != null)
                {
                    Log.Logger.Error(ex);
                }
                ApplicationController.ShowError(ex);
            }
        }

        /// <summary>
        /// One header per column in SelectedCsvTemplate, in the list's order; an empty list gives
        /// an empty header row.
        /// </summary>
        private string[] CreateHeader()
        {
            List<string> objectsToWrite = new List<string>();
            foreach (var column in SelectedCsvTemplate)
            {
                objectsToWrite.Add(column.Header);
            }
            return objectsToWrite.ToArray();
        }

        /// <summary>
        /// Produces the values for one book in the column order of SelectedCsvTemplate. A column
        /// whose BindingPath matches no case leaves outputString null and adds no value, so that
        /// row holds fewer values than the header.
        /// </summary>
        private string[] CreateDataRecord(Book book, int i)
        {
            List<string> objectsToWrite = new List<string>();
            foreach (var column in SelectedCsvTemplate)
            {
                string outputString = null;
                switch (column.BindingPath)
                {
                    case "title": outputString = book.FullTitle; break;
                    case "ISBN13": outputString = book.ISBN13 ?? string.Empty; break;
                    case "ISBN10": outputString = book.ISBN10 ?? string.Empty; break;
                    case "ASIN": outputString = book.ASIN ?? string.Empty; break;
                    case "GoogleId": outputString = book.GoogleID ?? string.Empty; break;
                    case "LCCN": outputString = book.LCCN ?? string.Empty; break;
                    case "Format": outputString = book.Format ?? string.Empty; break;
                    case "Weight": outputString = book.Weight ?? string.Empty; break;
                    // The IsAuthorViseVersa setting is read again from the container for every
                    // row. When it is false, the column takes AuthorsPureToString(5); when it is
                    // true, AuthorsLine.
                    case "author_sort": outputString = !ApplicationController.Container.GetExportedValue<IUserSettingsService>().IsAuthorViseVersa ? (book.AuthorsPureToString(5) ?? string.Empty): (book.AuthorsLine ?? string.Empty); break;
                    case "pubdate": outputString = book.Published ?? string.Empty; break;
                    case "Publisher": outputString = book.Publisher != null ? book.Publisher.Name : string.Empty; break;
                    case "Series": outputString = book.Series != null ? book.Series.Name : string.Empty; break;
                    case "series_index": outputString = book.IssueNumber.ToString(); break;
                    case "Genres": outputString = book.GenresToCVSString() ?? string.Empty; break;
                    case "Tags": outputString = book.TagsToString() ?? string.Empty; break;
                    case "path": outputString = book.GetBookFilesLineExport() ?? string.Empty; break;
                    case "FrontCover": outputString = book.FrontCoverLocation ?? string.Empty; break;
                    case "BackCover": outputString = book.BackCoverLocation ?? string.Empty; break;
                    case "Pages": outputString = book.Pages.ToString(); break;
                    case "Custom1": outputString = book.Custom1 ?? string.Empty; break;
                    case "Custom2": outputString = book.Custom2 ?? string.Empty; break;
                    case "Custom3": outputString = book.Custom3 ?? string.Empty; break;
                    case "Custom4": outputString = book.Custom4 ?? string.Empty; break;
                    case "Custom5": outputString = book.Custom5 ?? string.Empty; break;
                    case "Language": outputString = book.Language ?? string.Empty; break;
                    case "Link": outputString = book.Link ?? string.Empty; break;
                    case "Price": outputString = book.Price ?? string.Empty; break;
                    case "Description": outputString = RtfConverter.ConvertRTFtoText(book.Description) ?? string.Empty; break;
                    case "Toc": outputString = RtfConverter.ConvertRTFtoText(book.TOC) ?? string.Empty; break;
                    // DateAdd is nullable, and ToString on an empty nullable returns an empty
                    // string, so a book with no add date writes an empty field.
                    case "DateAdd": outputString = book.DateAdd.ToString() ?? string.Empty; break;
                    case "Dewey": outputString = book.Dewey ?? string.Empty; break;
                    case "LcCall": outputString = book.LcCall ?? string.Empty; break;
                }
                // Cases that map a null value to string.Empty still add a field. Only columns with
                // an unmatched BindingPath are skipped here.
                if (outputString != null)
                {
                    objectsToWrite.Add(outputString);
                }
            }
            return objectsToWrite.ToArray();
        }

        /// <summary>
        /// The CSV delimiter and text qualifier come from the settings service and are read once at
        /// the start of each CSV export.
        /// </summary>
        private string GetDelimiter()
        {
            return settingService.GetDelimiter();
        }

        private string GetTextQualifier()
        {
            return settingService.GetTextQualifier();
        }

        private int progress;

        /// <summary>
        /// The export loops raise it once per book, and NextMethod uses the final value in its
        /// completion text.
        /// </summary>
        public int Progress {
            get { return progress; }
            set
            {
                progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private int maximum;

        public int Maximum {
            get { return maximum; }
            set
            {
                maximum = value;
                RaisePropertyChanged("Maximum");
            }
        }

        private string text;

        public string Text {
            get { return text; }
            set
            {
                text = value;
                RaisePropertyChanged("Text");
            }
        }

        private string subText;

        public string SubText {
            get { return subText; }
            set
            {
                subText = value;
                RaisePropertyChanged("SubText");
            }
        }

        private bool isBusy;

        /// <summary>
        /// True only while NextMethod awaits an export task; CanBreak reads it.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Holds the wizard pages in display order. NextMethod and BackMethod index it by
        /// CurrentStep, so it must always have an entry at CurrentStep.
        /// </summary>
        public List<IView> WizardStack { get; set; } = new List<IView>();

        /// <summary>
        /// Index of ActiveView in WizardStack. It runs from 0 on the start page to 2 on the
        /// progress page once a format page has been inserted.
        /// </summary>
        public int CurrentStep { get; set; }

        /// <summary>
        ///     Back
        /// </summary>
        public DelegateCommand Back { get; set; }

        /// <summary>
        ///     Browse
        /// </summary>
        public ICommand Browse { get; set; }

        /// <summary>
        ///     Export to XML
        /// </summary>
        public ICommand ExportXml { get; set; }

        /// <summary>
        ///     Export to text
        /// </summary>
        public ICommand ExportText { get; set; }

        /// <summary>
        ///     Export to CSV
        /// </summary>
        public ICommand ExportCvs { get; set; }

        private string xmlFolder;

        public string XmlFolder
        {
            get { return xmlFolder; }
            set
            {
                xmlFolder = value;
                RaisePropertyChanged("XmlFolder");
            }
        }


        private string textFile;

        public string TextFile
        {
            get { return textFile; }
            set
            {
                textFile = value;
                RaisePropertyChanged("TextFile");
            }
        }

        private string csvFile;

        public string CsvFile
        {
            get { return csvFile; }
            set
            {
                csvFile = value;
                RaisePropertyChanged("CsvFile");
            }
        }

        private string nextButtonText;

        /// <summary>
        /// Set to Resources.Export when leaving the start page and never set back by BackMethod.
        /// </summary>
        public string NextButtonText
        {
            get { return nextButtonText; }
            set
            {
                nextButtonText = value;
                RaisePropertyChanged("NextButtonText");
            }
        }

        /// <summary>
        ///     Current wizard page
        /// </summary>
        public IView ActiveView
        {
            get { return activeView; }
            set
            {
                activeView = value;
                RaisePropertyChanged("ActiveView");
            }
        }

        /// <summary>
        /// Replaced at the start of each export in NextMethod. BreakMethod and the export loops use
        /// whichever instance is current.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();

        /// <summary>
        /// Shows the window modally over the given shell view. dialogResult is returned as it
        /// stands when the window closes: true once an export has run.
        /// </summary>
        public bool ShowDialog(IShellView owner)
        {
            ViewCore.ShowDialog(owner);
            return dialogResult;
        }
    }
}
