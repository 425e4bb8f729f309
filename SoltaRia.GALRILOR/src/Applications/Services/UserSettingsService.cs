/*
 * Holds the user's settings as public properties whose initializers give the defaults, and stores
 * them as indented JSON in a single file: settings.json in the program's data folder unless
 * another path is given. The constructor calls Reload, which first resets every property to its
 * default and then overwrites the properties named in the file; Save writes every property back.
 * Defaults come from serializing a fresh instance built with a null path. That instance reads
 * nothing and never resets, so building it does not recurse. The cover and ebook folders can be
 * changed through the question service's folder picker.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing.Imaging;
using System.IO;
using AlfaReader.ReaderService.Models;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Helpers;

namespace SoltaRia.GALRILOR.Applications.Services
{
    /// <summary>
    /// How texts are shown.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// The only member, so SelectedViewMode, which has no initializer, starts as Default.
        /// </summary>
        Default
    }

    /// <summary>
    /// The user's settings, kept as JSON in the program's data folder (or the file given) between
    /// runs.
    /// </summary>
    [Export(typeof(IUserSettingsService))]
    public class UserSettingsService : IUserSettingsService
    {
        /// <summary>
        /// Replace makes PopulateObject put new StringCollection and other object values in place
        /// instead of adding the file's entries to the existing ones. Without it, ExtensionChecked
        /// would hold the defaults plus the saved items, so an extension present in both would
        /// appear twice.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// The default file is settings.json under ApplicationConstants.AemdataPath.
        /// </summary>
        public UserSettingsService() : this(Path.Combine(ApplicationConstants.AemdataPath, "settings.json"))
        {
        }

        /// <summary>
        /// Settings read from the file when it exists; null gives the defaults, not kept anywhere.
        /// </summary>
        public UserSettingsService(string filePath)
        {
            // Set before Reload, which checks it. With null, Reset does nothing and no file is
            // read, so the instance keeps its initializer values.
            FilePath = filePath;
            Reload();
        }

        /// <summary>
        /// Kept out of the JSON, so the file does not record its own path.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; }

        /// <summary>
        /// Comma and double quote by default, returned by GetDelimiter and GetTextQualifier.
        /// </summary>
        public string Delimiter { get; set; } = ",";
        public string TextQualifier { get; set; } = "\"";

        public bool StartAsWebServer { get; set; }
        public int SelectedPlugin { get; set; }
        public short UpdateChanel { get; set; }
        public bool IsAutoUpdate { get; set; }
        public string WebServerUser { get; set; }
        public string WebServerPassword { get; set; }
        public bool IsUseAuthentication { get; set; }
        public bool IsAutostartWebServer { get; set; }
        public string HtmlImageBookViewType { get; set; }
        public string HtmlImageBookView { get; set; }
        public string HtmlImageBookDisplay { get; set; }
        public bool UseIternalReader { get; set; }
        public bool IsDeleteSourceBooks { get; set; }
        public int ScanSelectedGroupIndex { get; set; }
        public bool IsGroupScanBooks { get; set; }
        public int AudioSortIndex { get; set; }
        public bool AudioSortIsAscending { get; set; }
        public bool IsAutoChangeAudioFile { get; set; }
        public bool IsBackupBook { get; set; }
        public string OPDSServerName { get; set; }
        /// <summary>
        /// The port is kept as text and is 8080 by default.
        /// </summary>
        public string OPDSServerPort { get; set; } = "8080";
        public int OPDSThreshold { get; set; }
        public int OPDSWrongAttemptsCount { get; set; }
        public bool OPDSUseAbsoluteUri { get; set; }
        public bool OPDSUseHTTPAuth { get; set; }
        public bool OPDSBanClients { get; set; }
        public bool OPDSRememberClients { get; set; }
        public int OPDSInterfaceIndex { get; set; }
        /// <summary>
        /// Flags with an initializer start true; the rest start false, zero or null until the file
        /// or the user sets them.
        /// </summary>
        public bool IsUpdateMissingData { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool IsBookDetailsVisible { get; set; } = true;
        public byte BookView { get; set; }
        public bool IsMD5 { get; set; }
        public string SplitChar { get; set; } = ":";
        public bool IsFirstLoad { get; set; }
        /// <summary>
        /// Every extraction step is on by default.
        /// </summary>
        public bool ExtractISBNFileContent { get; set; } = true;
        public bool ExtractISBNFileName { get; set; } = true;
        public bool ExtractMetaData { get; set; } = true;
        public bool ExtractThumb { get; set; } = true;
        public bool ExtractCover { get; set; } = true;
        public bool IsFullTextSearch { get; set; }
        public bool IsUseOPF { get; set; }
        /// <summary>
        /// Every field transfer is on by default.
        /// </summary>
        public bool IsAuthorsTransfer { get; set; } = true;
        public bool IsAutoStartSearch { get; set; }
        public bool IsBackCoverTransfer { get; set; } = true;
        public bool IsDescriptionTransfer { get; set; } = true;
        public bool IsDimensionTransfer { get; set; } = true;
        public bool IsEditionTransfer { get; set; } = true;
        public bool IsFormatTransfer { get; set; } = true;
        public bool IsFrontCoverTransfer { get; set; } = true;
        public bool IsGenreTransfer { get; set; } = true;
        public bool IsISBN10Transfer { get; set; } = true;
        public bool IsISBN13Transfer { get; set; } = true;
        public bool IsLinkTransfer { get; set; } = true;
        public bool IsPagesTransfer { get; set; } = true;
        public bool IsPriceTransfer { get; set; } = true;
        public bool IsPubDateTransfer { get; set; } = true;
        public bool IsPublisherTransfer { get; set; } = true;
        public bool IsScanSubDirectory { get; set; } = true;
        public bool IsSeriesTransfer { get; set; } = true;
        public bool IsThumbTransfer { get; set; } = true;
        public bool IsTitleTransfer { get; set; } = true;
        public bool IsTOCTransfer { get; set; } = true;
        public bool IsWeightTransfer { get; set; } = true;
        public bool IsRatingTransfer { get; set; } = true;
        public bool IsTagsTransfer { get; set; } = true;
        public bool IsSplitTitle { get; set; }
        public bool IsDeleteBookAfterUpdate { get; set; }
        public string LastEBookFolder { get; set; }
        /// <summary>
        /// Evaluated for each instance, so the default is the current user's Documents folder when
        /// the object is built.
        /// </summary>
        public string ScanFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        public string BackUpFolder { get; set; }
        public string RenameDateFormat { get; set; }
        public string RenamingFilesTemplatesDefault { get; set; }
        public StringCollection RenamingFilesTemplates { get; set; } = new StringCollection();
        public bool IsGenreImport { get; set; } = true;
        public bool IsOverwriteFiles { get; set; }
        public string RenameFolder { get; set; }
        public bool IsIncludeFolders { get; set; }
        public bool IsIncludeCovers { get; set; }
        public bool IsUpdatePath { get; set; }
        /// <summary>
        /// Covers folder under the same data folder as the default settings file.
        /// </summary>
        public string CoverFolder { get; set; } = Path.Combine(ApplicationConstants.AemdataPath, "Covers");
        public string EbookFolder { get; set; }
        /// <summary>
        /// Cover images default to JPEG.
        /// </summary>
        public ImageFormat CoverFormat { get; set; } = ImageFormat.Jpeg;
        public bool IsSelectCoverFolder { get; set; }
        public bool IsSelectEbookFolder { get; set; }
        public StringCollection Plugins { get; set; } = new StringCollection();
        public StringCollection CheckedPlugins { get; set; } = new StringCollection();
        /// <summary>
        /// Extension starts empty, while ExtensionChecked starts with every extension in
        /// BookFactory.AllowedExtensions.
        /// </summary>
        public StringCollection Extension { get; set; } = new StringCollection();
        public StringCollection ExtensionChecked { get; set; } = Collection(BookFactory.AllowedExtensions);
        /// <summary>
        /// Sorted by Title, ascending, until changed.
        /// </summary>
        public SortDescription DefaultSort { get; set; } = new SortDescription("Title", ListSortDirection.Ascending);
        public string CheckPluginName { get; set; }
        /// <summary>
        /// Thumbnail height defaults to 200.
        /// </summary>
        public int ThumbHeight { get; set; } = 200;
        public string GALRILORDataBase { get; set; }
        public ViewMode SelectedViewMode { get; set; }
        public string ImportTextFilePath { get; set; }
        public string LastOpenedDB { get; set; }
        public bool IsLoadPrevious { get; set; }
        public int BookMouseClick { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }
        public string Custom4 { get; set; }
        public string Custom5 { get; set; }
        public bool Book3DVisible { get; set; }
        public bool IsCalculateMD5 { get; set; }
        public string GoogleBooksXML { get; set; }
        public string SelectedRenameParam { get; set; }
        public bool IsCreateFolderRenameParam { get; set; }
        public bool AuthorsPaneIsGrouping { get; set; }
        public bool IsAuthorSortingAsc { get; set; } = true;
        public bool IsPublishersSortingAsc { get; set; } = true;
        public bool IsSeriesSortingAsc { get; set; } = true;
        public bool IsTagsSortingAsc { get; set; } = true;
        public bool IsGenresSortingAsc { get; set; } = true;
        public string ISOPath { get; set; }
        public bool IsTemplated { get; set; }
        public bool IsLCCNTransfer { get; set; } = true;
        public bool IsASINTransfer { get; set; } = true;
        public bool IsGoogleIDTransfer { get; set; } = true;
        public bool IsLCCallTransfer { get; set; } = true;
        public bool IsDeweyTransfer { get; set; } = true;
        public bool IsAuthorViseVersa { get; set; }
        public int SelectedIndexAccent { get; set; }
        public int SelectedIndexTheme { get; set; }
        public bool SkipFiles { get; set; } = true;
        public bool IsEnableLog { get; set; }
        public int WrapViewSelectedTemplate { get; set; }
        public int SelectedLanguage { get; set; }
        public bool IsWizardShow { get; set; }
        public string TextExportTemplate { get; set; } = "<Number>. <Title> - <Author>";
        public bool SkipBooks { get; set; }
        public SplitViewPanePlacement LibraryPanePlacement { get; set; }
        public int ListViewSelectedTemplate { get; set; }
        public int BatchSizeSave { get; set; } = 100;
        public int SelectedPaneIndex { get; set; }
        public string GPictureSearch_domain { get; set; }
        public int GPictureSearch_imageSearchColorList { get; set; }
        public int GPictureSearch_imageSearchSizeList { get; set; }
        public int GPictureSearch_language { get; set; }
        public int GPictureSearch_imageSearchTypeList { get; set; }
        public bool IsExtractCover { get; set; }
        public bool IsAutoSaveCover { get; set; }
        public bool IsAutoHideWebServer { get; set; }
        public int BookViewSelectedIndex { get; set; }
        public bool IsSkipFirstRow { get; set; } = true;
        public int SelectedBImagePeople { get; set; }
        public int SelectedBImageSize { get; set; }
        public int SelectedBImageColor { get; set; }
        public int SelectedBImageType { get; set; }

        public string GetDelimiter()
        {
            return Delimiter;
        }

        public string GetTextQualifier()
        {
            return TextQualifier;
        }

        public void SelectCoverFolder()
        {
            // Stored only when the picker returned a folder; the settings are not saved here.
            CoverFolder = SelectFolder(CoverFolder);
        }

        public void SelectEbookFolder()
        {
            EbookFolder = SelectFolder(EbookFolder);
        }

        public void Save()
        {
            // GetFullPath resolves a bare file name against the current directory, so
            // GetDirectoryName returns a folder to create rather than an empty string. A null
            // FilePath makes GetFullPath throw, so a defaults-only instance cannot be saved.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            // Every public property except FilePath is written, indented, replacing the whole
            // file.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented, JsonSettings));
        }

        /// <summary>
        /// Back to the defaults, then the values saved in the file.
        /// </summary>
        public void Reload()
        {
            // Reset comes first so a property missing from the file goes back to its default
            // instead of keeping its current value.
            Reset();
            if (FilePath != null && File.Exists(FilePath))
            {
                // PopulateObject sets only the properties the file names. An unreadable file or
                // malformed JSON throws out of Reload, and so out of the constructor.
                JsonConvert.PopulateObject(File.ReadAllText(FilePath), this, JsonSettings);
            }
        }

        public void Reset()
        {
            // This guard stops the recursion: the instance built below has a null path, so when
            // its own constructor reaches Reset, it returns here without building another.
            if (FilePath != null)
            {
                // Serializing a fresh instance gives the defaults as JSON; with Replace,
                // collections are swapped for new ones rather than merged.
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(new UserSettingsService(null)), this, JsonSettings);
            }
        }

        private static StringCollection Collection(IEnumerable<string> items)
        {
            // Copies the items; an empty sequence gives an empty collection.
            var collection = new StringCollection();
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }

        private static string SelectFolder(string folder)
        {
            // A null or empty answer from the picker keeps the current folder.
            var selected = ApplicationController.Container.GetExportedValue<IQuestionService>().SelectFolder(folder);
            return string.IsNullOrEmpty(selected) ? folder : selected;
        }
    }
}
