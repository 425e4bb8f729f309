using System;
using System.Runtime.InteropServices;


namespace SoltaRia.GALRILOR.Applications
{
    #region "Services/Enums/NodeType.cs"

    /// <summary>
    /// Mode folder tree nodes
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Members carry no explicit values, so each member's number is its position. This first
        /// member is 0, which is what an unassigned NodeType holds. Inserting, removing or moving
        /// any member renumbers every member after it, which matters wherever a NodeType is stored
        /// or compared as an integer.
        /// </summary>
        Undefiend,

        /// <summary>
        /// Year node
        /// </summary>
        Year,
        /// <summary>
        /// Group by first letter of title
        /// </summary>
        FirstLetterTitle,


        Extension,
        Today,
        Yesterday,
        LastWeek,
        LastMonth,

        LastYear,


        Rating,
        /// <summary>
        /// Rating0 to Rating5 are consecutive, so Rating0 + n gives the node for rating n (Rating0
        /// + 3 is Rating3). This holds only while their order is kept.
        /// </summary>
        Rating0,
        Rating1,
        Rating2,
        Rating3,
        Rating4,
        Rating5,

        HistorySelect,

		/// <summary>
		/// Group dublicate books by title
		/// </summary>
		DuplicateTitle,
		/// <summary>
		/// Root duplicate books by title
		/// </summary>
		DuplicateTitleRoot,


		/// <summary>
		/// Group dublicate books by ISBN10
		/// </summary>
		DuplicateISBN10,
		/// <summary>
		/// Root duplicate books by ISBN10
		/// </summary>
		DuplicateISBN10Root,

		/// <summary>
		/// Group dublicate books by ISBN13
		/// </summary>
		DuplicateISBN13,
		/// <summary>
		/// Root duplicate books by ISBN13
		/// </summary>
		DuplicateISBN13Root,


		/// <summary>
		/// Group duplicate books by file name
		/// </summary>
		DuplicateFile,
		/// <summary>
		/// Root duplicate books by file name
		/// </summary>
		DuplicateFileRoot,

		/// <summary>
		/// Group duplicate books by MD5
		/// </summary>
		DuplicateMD5,
		/// <summary>
		/// Root duplicate books by MD5
		/// </summary>
		DuplicateMD5Root,


		/// <summary>
		/// Link for display the books without genres
		/// </summary>
		[LocalizableDescription("Querieswithoutgenre", typeof(Resources.Strings))]
		WithoutGenre,

		/// <summary>
		/// Link for display the books without publisher
		/// </summary>
		[LocalizableDescription("Querieswithoutpub", typeof(Resources.Strings))]
		WithoutPublisher,

		/// <summary>
		/// Link for display the books without series
		/// </summary>
		[LocalizableDescription("Querieswithoutseries", typeof(Resources.Strings))]
		WithoutSeries,

		/// <summary>
		/// Link for display the books without front cover
		/// </summary>
		[LocalizableDescription("Queriesnotfront", typeof(Resources.Strings))]
		WithoutFrontCover,

		/// <summary>
		/// Link for display the books without back cover
		/// </summary>
		[LocalizableDescription("Qqueriesnotback", typeof(Resources.Strings))]
		WithoutBackCover,

		/// <summary>
		/// Link for display the books without book file
		/// </summary>
		[LocalizableDescription("Queriesnotfile", typeof(Resources.Strings))]
		WithoutBookFile,

		/// <summary>
		/// Link for display the books with book file but file not exists
		/// </summary>
		[LocalizableDescription("Queriesbookfilenotexists", typeof(Resources.Strings))]
		BookFileNotExists,

		/// <summary>
		/// Link for display the books without isbn10
		/// </summary>
		[LocalizableDescription("Queriesnotisbn10", typeof(Resources.Strings))]
		WithoutISBN10,


		/// <summary>
		/// Link for display the books without isbn13
		/// </summary>
		[LocalizableDescription("Queriesnotisbn13", typeof(Resources.Strings))]
		WithoutISBN13,

		/// <summary>
		/// Link for display the books without authors
		/// </summary>
		[LocalizableDescription("Querieswithoutautrhos", typeof(Resources.Strings))]
		WithoutAuthors,

		/// <summary>
		/// Link for display the books without thumbnail
		/// </summary>
		[LocalizableDescription("Querieswithoutthumbs", typeof(Resources.Strings))]
		WithoutThumbs,

		/// <summary>
		/// Link for display the books without tags
		/// </summary>
		[LocalizableDescription("Querieswithouttags", typeof(Resources.Strings))]
		WithoutTags,

		/// <summary>
		/// Link for display the books without description
		/// </summary>
		[LocalizableDescription("Querieswithoutdescription", typeof(Resources.Strings))]
		WithoutDescription,

		/// <summary>
		/// Link for display the books without toc
		/// </summary>
		[LocalizableDescription("Querieswithouttoc", typeof(Resources.Strings))]
		WithoutTOC,

		/// <summary>
		/// Link for display the books without price
		/// </summary>
		[LocalizableDescription("Querieswithoutprice", typeof(Resources.Strings))]
		WithoutPrice,


		LastAccess,

		Location,

		LocationDirectory,

		Drive,

		Book,

		/// <summary>
		/// Can't be located to the tree view
		/// </summary>
		RootPublisher,

		/// <summary>
		/// Can't be located to the tree view
		/// </summary>
		RootGenre,

		/// <summary>
		/// Can't be located to the tree view
		/// </summary>
		RootSeries,

		/// <summary>
		/// Can't be located to the tree view
		/// </summary>
		RootYear,

		/// <summary>
		/// Can't be located to the tree view
		/// </summary>
		RootTags,

		Tag,

		QuickSearch,


		Format,

		Language,

		Author,

		Genre,

		Publisher,

		Series,

		/// <summary>
		/// New node kinds appended after this last member leave every existing number unchanged.
		/// Add a comma here before appending one.
		/// </summary>
		ISBN13


	}
    #endregion

    #region "Services/Enums/Operator.cs"

    /// <summary>
    /// Коньюнкция
    /// </summary>
    public enum Operator
    {
        /// <summary>
        /// И
        /// </summary>
        AND, //0

        /// <summary>
        /// ИЛИ
        /// </summary>
        OR //1
    }

    #endregion
    #region "Enums/RolesEnum.cs"

    /// <summary>
    /// Роли участников создания книги (реализовано согласно стандарту МАРС)
    /// </summary>
    public enum RolesEnum
    {
        /// <summary>
        /// The trailing numbers are notes only. The real value is the member's position, so the two
        /// agree only while no role is inserted, removed or reordered. The resource key is a string
        /// literal equal to the member name, so renaming a member leaves its key as it was.
        /// </summary>
        [LocalizableDescription("Adapter", typeof(Resources.Strings))]
        Adapter, // 0

        [LocalizableDescription("Annotator", typeof(Resources.Strings))]
        Annotator, // 1

        [LocalizableDescription("Arranger", typeof(Resources.Strings))]
        Arranger, // 2

        [LocalizableDescription("Artist", typeof(Resources.Strings))]
        Artist, // 3

        [LocalizableDescription("AssociatedName", typeof(Resources.Strings))]
        AssociatedName, // 4

        [LocalizableDescription("Author", typeof(Resources.Strings))]
        Author, // 5

        [LocalizableDescription("AuthorInQuotationsOrTextExtracts", typeof(Resources.Strings))]
        AuthorInQuotationsOrTextExtracts, // 6

        [LocalizableDescription("AuthorOfAfterwordColophonEtc", typeof(Resources.Strings))]
        AuthorOfAfterwordColophonEtc, // 7

        [LocalizableDescription("AuthorOfIntroductionEtc", typeof(Resources.Strings))]
        AuthorOfIntroductionEtc, // 8

        [LocalizableDescription("BibliographicAntecedent", typeof(Resources.Strings))]
        BibliographicAntecedent, // 9

        [LocalizableDescription("BookProducer", typeof(Resources.Strings))]
        BookProducer, // 10

        [LocalizableDescription("Collaborator", typeof(Resources.Strings))]
        Collaborator, // 11

        [LocalizableDescription("Commentator", typeof(Resources.Strings))]
        Commentator, // 12

        [LocalizableDescription("Compiler", typeof(Resources.Strings))]
        Compiler, // 13

        [LocalizableDescription("Designer", typeof(Resources.Strings))]
        Designer, // 14

        [LocalizableDescription("Editor", typeof(Resources.Strings))]
        Editor, // 15

        [LocalizableDescription("Illustrator", typeof(Resources.Strings))]
        Illustrator, // 16

        [LocalizableDescription("Lyricist", typeof(Resources.Strings))]
        Lyricist, // 17

        [LocalizableDescription("MetadataContact", typeof(Resources.Strings))]
        MetadataContact, // 18

        [LocalizableDescription("Musician", typeof(Resources.Strings))]
        Musician, // 19

        [LocalizableDescription("Narrator", typeof(Resources.Strings))]
        Narrator, // 20

        [LocalizableDescription("Other", typeof(Resources.Strings))]
        Other, // 21

        [LocalizableDescription("Photographer", typeof(Resources.Strings))]
        Photographer, // 22

        [LocalizableDescription("Printer", typeof(Resources.Strings))]
        Printer, // 23

        [LocalizableDescription("Redactor", typeof(Resources.Strings))]
        Redactor, // 24

        [LocalizableDescription("Reviewer", typeof(Resources.Strings))]
        Reviewer, // 25

        [LocalizableDescription("Sponsor", typeof(Resources.Strings))]
        Sponsor, // 26

        [LocalizableDescription("ThesisAdvisor", typeof(Resources.Strings))]
        ThesisAdvisor, // 27

        [LocalizableDescription("Transcriber", typeof(Resources.Strings))]
        Transcriber, // 28

        /// <summary>
        /// Translator is the last role, with value 29. Roles appended after it keep existing
        /// numbers, while a role inserted in alphabetical order would shift every later one.
        /// </summary>
        [LocalizableDescription("Translator", typeof(Resources.Strings))]
        Translator, // 29

    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.FormatConverter
{
    #region "Converter/IBookFormatConverter.cs"

    /// <summary>
    /// Интерфейс для реализации конвертера книг из одного формата в другой.
    /// </summary>
    public interface IBookFormatConverter
    {
        /// <summary>
        /// Путь к исходной книге.
        /// </summary>
        string FilePath { set; get; }

        /// <summary>
        /// Получить расширение файла обработанного конвертером.
        /// </summary>
        string OutputExtension { get; }

        /// <summary>
        /// Получить расширение файла которое может обработывать конвертер.
        /// </summary>
        string[] InputExtension { get; }

        /// <summary>
        /// Запуск конвертации в асинхронном режиме.
        /// </summary>
        /// <returns>Имя временного файла</returns>
        System.Threading.Tasks.Task<string> ConvertAsync(string filepat);

        /// <summary>
        /// Запуск конвертации в синхронном режиме.
        /// </summary>
        string Convert();
        // Return converted file name

        System.Text.StringBuilder Log { get; set; }
    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.Helpers
{
    #region "Helpers/Native/GDI/IShellItem.cs"

    /// <summary>
    /// Ok is zero, the value of S_OK. Only zero equals Ok, so another success code such as S_FALSE
    /// (1) compares unequal.
    /// </summary>
    internal enum HResult
    {
        Ok = 0x0000,
    }

    #endregion

    #region "Helpers/Native/GDI/ThumbButton.cs"

    /// <summary>
    /// Sequential layout keeps the fields in declaration order, and that order must match the Win32
    /// THUMBBUTTON structure field for field. CharSet.Auto selects Unicode on current Windows, so
    /// Tip takes 260 two-byte characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct ThumbButton
    {
        /// <summary>
        /// Windows reports a click as WM_COMMAND with this code in the high word of wParam and the
        /// button Id in the low word.
        /// </summary>
        internal const int Clicked = 0x1800; //THBN_CLICKED

        /// <summary>
        /// Marshalled as a 32-bit unsigned value to fill the DWORD slot. Flags gets the same
        /// treatment further down.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        internal ThumbButtonMask Mask;

        internal uint Id;

        internal uint Bitmap;

        internal IntPtr Icon;

        /// <summary>
        /// ByValTStr counts the terminating null inside SizeConst, so at most 259 characters of tip
        /// text reach Windows. A longer string is cut short by the marshaller, not rejected.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        internal string Tip; //max 260 chars + 0x00

        [MarshalAs(UnmanagedType.U4)]
        internal ThumbButtonOptions Flags;
    }

    /// <summary>
    /// Each value is a separate bit and they are OR-ed together. Windows reads only the fields
    /// whose bit is set, so Icon | Tooltip (0x6) leaves Bitmap and Flags unread.
    /// </summary>
    internal enum ThumbButtonMask
    {
        Bitmap = 0x0001, //THB_BITMAP

        Icon = 0x0002, //THB_ICON

        Tooltip = 0x0004, //THB_TOOLTIP

        THB_FLAGS = 0x0008 //THB_FLAGS
    }

    [Flags]
    internal enum ThumbButtonOptions
    {
        /// <summary>
        /// Enabled is zero, so it means none of the other bits is set. HasFlag(Enabled) is true for
        /// every value, and Disabled | Enabled equals Disabled.
        /// </summary>
        Enabled = 0x00000000, //THBF_ENABLED

        Disabled = 0x00000001, //THBF_DISABLED

        DismissOnClick = 0x00000002, //THBF_DISMISSONCLICK

        NoBackground = 0x00000004, //THBF_NOBACKGROUND

        Hidden = 0x00000008, //THBF_HIDDEN

        NonInteractive = 0x00000010 //THBF_NONINTERACTIVE
    }

    #endregion

    #region "Helpers/Native/GDI/ITaskbarList.cs"

    /// <summary>
    /// Values are bits and can be combined, so 0x3 is UseAppThumbnailAlways |
    /// UseAppThumbnailWhenActive. Without [Flags], ToString prints such a combination as a plain
    /// number.
    /// </summary>
    internal enum SetTabPropertiesOption
    {
        None = 0x0,

        UseAppThumbnailAlways = 0x1,

        UseAppThumbnailWhenActive = 0x2,

        UseAppPeekAlways = 0x4,

        UseAppPeekWhenActive = 0x8
    }

    /// <summary>
    /// Each value is a single bit, and NoProgress is 0 and therefore the default. The type has no
    /// [Flags] attribute, so ToString prints a combination as a number: Error | Paused gives "12".
    /// </summary>
    public enum TaskbarProgressBarStatus
    {
        NoProgress = 0x0,

        Indeterminate = 0x1,

        Normal = 0x2,

        Error = 0x4,

        Paused = 0x8

    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.Repository
{
    #region "Repository/IRepository.cs"

    /// <summary>
    /// The class constraint limits T to reference types, which allows Find, GetByName, Add and
    /// GetByNameOrCreate to return null.
    /// </summary>
    public interface IRepository<T> where T : class
    {
        /// <summary>
        /// Потокобезопасная коллекция.
        /// </summary>
        SoltaRia.Common.SyncObservableCollection<T> SyncItems { get; }

        /// <summary>
        /// Поиск объекта по Guid.
        /// </summary>
        T Find(Guid id);

        /// <summary>
        /// Поиск объекта по уникальному полю.
        /// </summary>
        T GetByName(string name);

        /// <summary>
        /// Добавить объект.
        /// </summary>
        T Add(string name);

        /// <summary>
        /// Добавить или найти объект.
        /// </summary>
        T GetByNameOrCreate(string name);
    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.Services
{
    public interface IHelpService
    {
        void OpenHelp(System.Waf.Applications.IView view);

        void OpenHelp(string url);
    }
}

namespace SoltaRia.GALRILOR.Applications.Services
{
    #region "Services/IQuestionService.cs"

    public interface IQuestionService
    {
        System.Version MainVersion { get; }


        string SelectCalibreDataBase();

        string SelectBookCatDataBase();

        void SplashEndDisplay();

        void ShowSplashMessage(string mess);

        /// <summary>
        /// Show a question message box with Yes, No and Cancel button. 
        /// The message box returns either true (Yes), false (No) or null (Cancel).
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Return true if the user confirms the question with "Yes" otherwise false.</returns>
        bool? ShowQuestion(string message);


        /// <summary>
        /// Show a question message box and return if the user confirms it with "Yes".
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Return true if the user confirms the question with "Yes" otherwise false.</returns>
        bool ShowYesNoQuestion(string message);

        /// <summary>
        /// Show a question message box and return if the user confirms it with "Yes".
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="title">Title</param>
        /// <returns>Return true if the user confirms the question with "Yes" otherwise false.</returns>
        bool ShowYesNoQuestion(string message, string title);


        /// <summary>
        /// Show a question message box with Yes, No and Cancel button and return the clicked button.
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Return the clicked button.</returns>
        System.Windows.MessageBoxResult ShowYesNoCancelQuestion(string message);

        bool ShowExclamation(string message);


        /// <summary>
        /// Zeigt ein Nachrichtenfeld mit der Meldung an und bietet OK-Schaltfläche.
        /// </summary>
        /// <param name="message">Meldung</param>
        void ShowExclamationOk(string message);

        /// <summary>
        /// Show a messagebox.
        /// </summary>
        void ShowMessage(string message);

        /// <summary>
        /// Ermöglicht den Benutzer eine Datei(en) auszuwählen.
        /// Allows the user to select a file(s).
        /// </summary>
        string SelectFile(string filepath, string title, bool isImage);

        string[] SelectFiles(string filepath, string title);

        void ShowError(string message);

        /// <summary>
        /// Show an error message to the user.
        /// </summary>
        /// <param name="title">Title of the error dialog.</param>
        /// <param name="message">Formatted error message.</param>
        void ShowError(string title, string message);

        string SelectFolder(string dir);

        string SelectISOFile();

        /// <summary>
        /// Get dialog for select sqlite database file
        /// </summary>
        /// <returns>Full file name</returns>
        string SelectDBFile();

		string SelectXMLFile();

		string OpenXMLFile();

		string SelectCSVFile();

		string SelectTXTFile();

		string OpenSDFFile(string title);

		string OpenTXTCSVFile();

		string SaveCSVFile(string title);

		/// <summary>
		/// Get dialog for select image file
		/// </summary>
		/// <param name="filename">Full file name</param>
		/// <returns>File name</returns>
		string SelectImageFile(string filename);

        void CopyToClipboard(string text);

		string Version { get; }

		System.ComponentModel.IComponent FolderDialog { get; }

		string CopyMoveFile(bool isCopy, string file, object owner);

		string CopyMoveFile(bool isCopy, string file, string folder, object owner);

		/// <summary>
		/// Отображаем диалог для получения папки назначения
		/// </summary>
		/// <returns>Выбраная папка</returns>
		string GetCopyMoveFolder();


		/// <summary>
		/// Открывает диалоговое окно, где пользователь может указать ebook файл для открытия.
		/// </summary>
		string SelectEbookFile(string filename, string folder);

        /// <summary>
        /// Error with an ignore button.
        /// </summary>
        /// <param name="message">The message.</param>
        bool ShowErrorAbort(string message);
    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.Services
{
	#region "Services/IUserSettingsService.cs"

	/// <summary>
	/// Members of IParseSettings are inherited, so every implementation must supply them as well as
	/// the ones listed here.
	/// </summary>
	public interface IUserSettingsService : AlfaReader.ReaderService.Common.IParseSettings
	{
		#region  Properties
		#region General

		bool StartAsWebServer { get; set; }


		int SelectedPlugin { get; set; }

		short UpdateChanel { get; set; }

		#endregion

		#region ServerSettings

		bool IsAutoUpdate { get; set; }

		string WebServerUser { get; set; }

		string WebServerPassword { get; set; }


		bool IsUseAuthentication { get; set; }

		bool IsAutostartWebServer { get; set; }

		#endregion

		#region ImageViewerSettings


		string HtmlImageBookViewType { get; set; }


		string HtmlImageBookView { get; set; }


		string HtmlImageBookDisplay { get; set; }


		bool UseIternalReader { get; set; }

		#endregion

		#region ScanBooks


		bool IsDeleteSourceBooks { get; set; }


		int ScanSelectedGroupIndex { get; set; }

		bool IsGroupScanBooks { get; set; }

		#endregion

		#region Audio

		int AudioSortIndex { get; set; }

		bool AudioSortIsAscending { get; set; }

		bool IsAutoChangeAudioFile { get; set; }

		#endregion

		#region OPDSServer


		bool IsBackupBook { get; set; }

		string OPDSServerName { get; set; }

		/// <summary>
		/// The port is held as text and has to be converted to a number in the range 0 to 65535
		/// before use as a port.
		/// </summary>
		string OPDSServerPort { get; set; }

		int OPDSThreshold { get; set; }

		int OPDSWrongAttemptsCount { get; set; }

		bool OPDSUseAbsoluteUri { get; set; }

		bool OPDSUseHTTPAuth { get; set; }

		bool OPDSBanClients { get; set; }

		bool OPDSRememberClients { get; set; }

		int OPDSInterfaceIndex { get; set; }

		#endregion
		#endregion

		#region Fields

		bool IsUpdateMissingData { get; set; }


		bool IsStatusBarEnabled { get; set; }

		/// <summary>
		/// Read-only in this contract, unlike the neighbouring settings, so it cannot be changed
		/// through this interface.
		/// </summary>
		bool IsBookDetailsVisible { get; }

		/// <summary>
		/// Held as a byte, so only values 0 to 255 fit.
		/// </summary>
		byte BookView { get; set; }


		bool IsMD5 { get; set; }


		string SplitChar { get; set; }

		bool IsFirstLoad { get; set; }


		bool ExtractISBNFileContent { get; set; }

		bool ExtractISBNFileName { get; set; }


		bool ExtractMetaData { get; set; }

		bool ExtractThumb { get; set; }

		bool ExtractCover { get; set; }


		#region AddData


		bool IsFullTextSearch { get; set; }


		bool IsUseOPF { get; set; }

		#endregion

		#region AFS

		bool IsAuthorsTransfer { get; set; }


		bool IsAutoStartSearch { get; set; }

		bool IsBackCoverTransfer { get; set; }


		bool IsDescriptionTransfer { get; set; }

		bool IsDimensionTransfer { get; set; }

		bool IsEditionTransfer { get; set; }

		bool IsFormatTransfer { get; set; }

		bool IsFrontCoverTransfer { get; set; }

		bool IsGenreTransfer { get; set; }

		bool IsISBN10Transfer { get; set; }

		bool IsISBN13Transfer { get; set; }

		bool IsLinkTransfer { get; set; }

		bool IsPagesTransfer { get; set; }

		bool IsPriceTransfer { get; set; }

		bool IsPubDateTransfer { get; set; }

		bool IsPublisherTransfer { get; set; }

		bool IsScanSubDirectory { get; set; }

		bool IsSeriesTransfer { get; set; }

		bool IsThumbTransfer { get; set; }

		bool IsTitleTransfer { get; set; }

		bool IsTOCTransfer { get; set; }

		bool IsWeightTransfer { get; set; }

		bool IsRatingTransfer { get; set; }

		bool IsTagsTransfer { get; set; }

		bool IsSplitTitle { get; set; }


		bool IsDeleteBookAfterUpdate { get; set; }

		#endregion

		#region SelectFolder


		string LastEBookFolder { get; set; }

		string ScanFolder { get; set; }

		string BackUpFolder { get; set; }
		#endregion

		#region Convert

		string RenameDateFormat { get; set; }

		string RenamingFilesTemplatesDefault { get; set; }

		System.Collections.Specialized.StringCollection RenamingFilesTemplates { get; set; }

		bool IsGenreImport { get; set; }

		bool IsOverwriteFiles { get; set; }

		string RenameFolder { get; set; }

		bool IsIncludeFolders { get; set; }

		bool IsIncludeCovers { get; set; }

		bool IsUpdatePath { get; set; }

		#endregion

		#region FolderCover

		string CoverFolder { get; set; }

		string EbookFolder { get; set; }

		void SelectCoverFolder();

		System.Drawing.Imaging.ImageFormat CoverFormat { get; set; }

		bool IsSelectCoverFolder { get; set; }

		bool IsSelectEbookFolder { get; set; }
		#endregion

		#region Properties


		void Save();

		void Reload();

		void Reset();

		#endregion




		#region Devices

		System.Collections.Specialized.StringCollection Plugins { get; set; }

		System.Collections.Specialized.StringCollection CheckedPlugins { get; set; }


		#endregion

		#region Extentions

		System.Collections.Specialized.StringCollection Extension { get; set; }

		System.Collections.Specialized.StringCollection ExtensionChecked { get; set; }
		#endregion


		#region MainWindow



		#region Book List

		/// <summary>
		/// SortDescription is a struct, so the getter returns a copy. Setting PropertyName or
		/// Direction directly on the property is rejected by the compiler, and changing a local
		/// copy does not reach the setting. Assign a new SortDescription to change the sort.
		/// </summary>
		System.ComponentModel.SortDescription DefaultSort { get; set; }

		#endregion

		#region Plugin

		string CheckPluginName { get; set; }


		#endregion

		#region ShowThumbDialog + CoverBookViewModel


		int ThumbHeight { get; set; }


		#endregion

		#region DataBase

		string GALRILORDataBase { get; set; }

		#endregion





		#region ViewTexts

		ViewMode SelectedViewMode { get; set; }


		#endregion


		#region ImportTextFile

		string ImportTextFilePath { get; set; }


		#endregion

		#region CoversHTMLViewer

		string LastOpenedDB { get; set; }
		#endregion

		#region WebServer

		bool IsLoadPrevious { get; set; }

		int BookMouseClick { get; set; }


		#endregion

		#region UserFields


		string Custom1 { get; set; }

		string Custom2 { get; set; }

		string Custom3 { get; set; }

		string Custom4 { get; set; }

		string Custom5 { get; set; }

		#endregion
		#region Book Viewer

		bool Book3DVisible { get; set; }
		#endregion


		bool IsCalculateMD5 { get; set; }


		string GoogleBooksXML { get; set; }


		string SelectedRenameParam { get; set; }

        bool IsCreateFolderRenameParam { get; set; }


		#region LibraryTree

		bool AuthorsPaneIsGrouping { get; set; }


		bool IsAuthorSortingAsc { get; set; }

		bool IsPublishersSortingAsc { get; set; }


		bool IsSeriesSortingAsc { get; set; }

		bool IsTagsSortingAsc { get; set; }

		bool IsGenresSortingAsc { get; set; }

		#endregion



		string ISOPath { get; set; }

		bool IsTemplated { get; set; }


		#region New Transfer Fields

		bool IsLCCNTransfer { get; set; }

		bool IsASINTransfer { get; set; }

		bool IsGoogleIDTransfer { get; set; }

		bool IsLCCallTransfer { get; set; }

		bool IsDeweyTransfer { get; set; }
		#endregion

		bool IsAuthorViseVersa { get; set; }


		int SelectedIndexAccent { get; set; }

		int SelectedIndexTheme { get; set; }

		bool SkipFiles { get; set; }

		bool IsEnableLog { get; set; }


		int WrapViewSelectedTemplate { get; set; }
        int SelectedLanguage { get; set; }

		bool IsWizardShow { get; set; }

		string TextExportTemplate { get; set; }

		bool SkipBooks { get; set; }

		/// <summary>
		/// A MahApps SplitView placement, either Left or Right.
		/// </summary>
		MahApps.Metro.Controls.SplitViewPanePlacement LibraryPanePlacement { get; set; }


		int ListViewSelectedTemplate { get; set; }

		int BatchSizeSave { get; set; }

        int SelectedPaneIndex { get; set; }


		string GPictureSearch_domain { get; set; }

		int GPictureSearch_imageSearchColorList { get; set; }

		int GPictureSearch_imageSearchSizeList { get; set; }

		int GPictureSearch_language { get; set; }

		int GPictureSearch_imageSearchTypeList { get; set; }

		bool IsExtractCover { get; set; }

		bool IsAutoSaveCover { get; set; }

		bool IsAutoHideWebServer { get; set; }

		int BookViewSelectedIndex { get; set; }

		bool IsSkipFirstRow { get; set; }
		#endregion
		#endregion


		#region Users Functions

		string GetTextQualifier();


		string GetDelimiter();

		void SelectEbookFolder();

		#endregion

        int SelectedBImagePeople
        {
            get;set;
        }

        int SelectedBImageSize
        {
            get;set;
        }

        int SelectedBImageColor
        {
            get;set;
        }

        int SelectedBImageType
        {
            get;set;
        }

    }
	#endregion
}

namespace SoltaRia.GALRILOR.Applications.OPDS.Client
{
    #region "OPDS/Client/INavigationItemViewModel.cs"

    public interface INavigationItemViewModel
    {
        /// <summary>
        /// The title of the <see cref="T:INavigationItemViewModel"/>.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The identifier of the <see cref="T:INavigationItemViewModel"/>.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The list of <see cref="ILinkViewModel"/> relating to this <see cref="T:INavigationItemViewModel"/>.
        /// </summary>
        System.Collections.Generic.IList<ILinkViewModel> Links { get; set; }

        /// <summary>
        /// Uri to this INavigationItemViewModel relative to the OPDS Server
        /// </summary>
        Uri RootUri { get; set; }
    }
    #endregion
    #region "OPDS/Client/ILinkViewModel.cs"

    public interface ILinkViewModel
    {
        /// <summary>
        /// The title for the <see cref="T:INavigationItemViewModel"/>
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The title of the eBook related to the <see cref="T:ILinkViewModel"/> if the <see cref="P:ILinkViewModel.MediaType"/> is 'application/epub+zip'.
        /// </summary>
        string BookTitle { get; set; }

        /// <summary>
        /// Uri to the OPDS server
        /// </summary>
        Uri RootUri { get; set; }

        /// <summary>
        /// The uri of the <see cref="T:ILinkViewModel"/>
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// The MediaType
        /// </summary>
        string MediaType { get; }

        /// <summary>
        /// The relationship type
        /// </summary>
        string RelationshipType { get; }
    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    #region "OPDS/Client/ICoverSelector.cs"

    public interface ICoverSelector
    {
        byte[] SelectedCover { get; set; }

        string WindowTitle { get; }

        System.Windows.Media.Imaging.BitmapSource RenderPage(int pageNumber);

        System.Windows.Input.ICommand ViewCover { get; set; }
    }
    #endregion
}

namespace SoltaRia.GALRILOR.Applications.OPDS
{
	/// <summary>
	/// Values follow position, so Author is 0 and is the default. Sequence and Series are separate
	/// members with separate values.
	/// </summary>
	public enum SearchFor
	{
		Author,

		Sequence,

		Genre,

		Title,

		Publisher,

		Series,

		TitleLetter,

		LastAdded,

		Year
	}


	/// <summary>
	/// GOST is 0, so an unassigned TransliterationType reads as GOST.
	/// </summary>
	public enum TransliterationType
	{
		GOST,

		ISO
	}

}
