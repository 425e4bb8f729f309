/*
 * Puts questions and file, folder and clipboard requests to the user through standard Windows
 * dialogs. Every dialog and message box goes through MessageService.OnUiThread, so a caller on a
 * worker thread blocks until the user answers and then gets the result back. Open and Save build
 * file dialogs from a filter, an optional start path and a title, and Folder turns that start path
 * into the folder the dialog opens in. The question methods map the button the user pressed to a
 * bool, a nullable bool or a MessageBoxResult.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;
using SoltaRia.GALRILOR.Applications.Helpers;
using SoltaRia.GALRILOR.Applications.Services;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace SoltaRia.GALRILOR.Presentation.Services
{
    /// <summary>
    /// Questions and file or folder choices put to the user. A cancelled choice returns an empty
    /// string.
    /// </summary>
    [Export(typeof(IQuestionService))]
    public class QuestionService : IQuestionService
    {
        /// <summary>
        /// The filter format is description|pattern pairs; this pair is appended to other filters
        /// to add an any-file choice.
        /// </summary>
        private const string AllFiles = "All files (*.*)|*.*";

        /// <summary>
        /// Falls back to 1.0 when there is no entry assembly, as when the code is called from
        /// unmanaged code.
        /// </summary>
        public Version MainVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0);

        public string Version => MainVersion.ToString();

        /// <summary>
        /// Each read returns a new dialog, which the caller owns.
        /// </summary>
        public IComponent FolderDialog => new FolderBrowserDialog();

        public string SelectCalibreDataBase() => Open("Calibre library (metadata.db)|metadata.db", null, null);

        public string SelectBookCatDataBase() => Open(AllFiles, null, null);

        /// <summary>
        /// A semicolon separates two patterns within one filter entry; the all-files pair follows
        /// as a second choice.
        /// </summary>
        public string SelectDBFile() => Open("Library (*.galrilor;*.galrilor1)|*.galrilor;*.galrilor1|" + AllFiles, null, null);

        public string OpenXMLFile() => Open("XML (*.xml)|*.xml", null, null);

        public string OpenSDFFile(string title) => Open("Library (*.sdf)|*.sdf", null, title);

        public string OpenTXTCSVFile() => Open("CSV, text (*.csv;*.txt)|*.csv;*.txt|" + AllFiles, null, null);

        /// <summary>
        /// The ISO, XML, CSV and text choices use a save dialog, so the chosen file need not exist
        /// yet.
        /// </summary>
        public string SelectISOFile() => Save("ISO image (*.iso)|*.iso", null);

        public string SelectXMLFile() => Save("XML (*.xml)|*.xml", null);

        public string SelectCSVFile() => Save("CSV (*.csv)|*.csv", null);

        public string SelectTXTFile() => Save("Text (*.txt)|*.txt", null);

        public string SaveCSVFile(string title) => Save("CSV (*.csv)|*.csv", title);

        public string SelectImageFile(string filename) => Open(ApplicationConstants.ImageFilter, filename, null);

        /// <summary>
        /// A null folder or name is treated as empty, because Path.Combine throws on null; Open
        /// then starts in the folder part of the path and proposes the name.
        /// </summary>
        public string SelectEbookFile(string filename, string folder) => Open(AllFiles, Path.Combine(folder ?? string.Empty, filename ?? string.Empty), null);

        public string SelectFile(string filepath, string title, bool isImage) => Open(isImage ? ApplicationConstants.ImageFilter : AllFiles, filepath, title);

        public string[] SelectFiles(string filepath, string title)
        {
            return MessageService.OnUiThread(() =>
            {
                var dialog = new OpenFileDialog { Filter = AllFiles, Multiselect = true, Title = title, InitialDirectory = Folder(filepath) };
                // A cancelled or closed dialog gives an empty array, not null.
                return dialog.ShowDialog() == true ? dialog.FileNames : new string[0];
            });
        }

        public string SelectFolder(string dir)
        {
            return MessageService.OnUiThread(() =>
            {
                // A null dir becomes empty, so no start folder is preset; the WinForms dialog is
                // disposed once the answer is read.
                using (var dialog = new FolderBrowserDialog { SelectedPath = dir ?? string.Empty })
                {
                    return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : string.Empty;
                }
            });
        }

        public string GetCopyMoveFolder() => SelectFolder(null);

        /// <summary>
        /// Asks for the folder first; if the user cancels, the overload below returns an empty
        /// string without touching the file.
        /// </summary>
        public string CopyMoveFile(bool isCopy, string file, object owner) => CopyMoveFile(isCopy, file, GetCopyMoveFolder(), owner);

        /// <summary>
        /// Copies or moves the file into the folder and returns its new path; empty when there is
        /// no folder or it fails (the error is shown).
        /// </summary>
        public string CopyMoveFile(bool isCopy, string file, string folder, object owner)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return string.Empty;
            }
            try
            {
                // The file keeps its name in the new folder: C:\in\a.pdf moved to D:\books becomes
                // D:\books\a.pdf.
                var target = Path.Combine(folder, Path.GetFileName(file));
                if (isCopy)
                {
                    // With overwrite false, an existing file of that name makes Copy throw; Move
                    // throws as well when the target exists. Both cases end in the catch.
                    File.Copy(file, target, false);
                }
                else
                {
                    File.Move(file, target);
                }
                return target;
            }
            catch (Exception e)
            {
                // The error is shown here, so callers only need to check for an empty result.
                ShowError(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The clipboard is set on the UI thread; the returned true exists only to give OnUiThread
        /// a result type. Null text becomes empty because SetText rejects null.
        /// </summary>
        public void CopyToClipboard(string text) => MessageService.OnUiThread(() => { Clipboard.SetText(text ?? string.Empty); return true; });

        public void SplashEndDisplay()
        {
            // The program shows no splash screen.
        }

        public void ShowSplashMessage(string mess)
        {
            // The program shows no splash screen.
        }

        public bool? ShowQuestion(string message)
        {
            // Cancel is the default button; Cancel and any other result map to null.
            switch (MessageService.Show(message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel))
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    return null;
            }
        }

        public bool ShowYesNoQuestion(string message) => ShowYesNoQuestion(message, null);

        public bool ShowYesNoQuestion(string message, string title)
        {
            // No is the default button, so pressing Enter answers no.
            return MessageService.Show(message, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, title) == MessageBoxResult.Yes;
        }

        public MessageBoxResult ShowYesNoCancelQuestion(string message) => MessageService.Show(message, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);

        /// <summary>
        /// True only when OK is pressed; Cancel is the default button.
        /// </summary>
        public bool ShowExclamation(string message) => MessageService.Show(message, MessageBoxButton.OKCancel, MessageBoxImage.Exclamation, MessageBoxResult.Cancel) == MessageBoxResult.OK;

        public void ShowExclamationOk(string message) => MessageService.Show(message, MessageBoxButton.OK, MessageBoxImage.Exclamation);

        public void ShowMessage(string message) => MessageService.Show(message, MessageBoxButton.OK, MessageBoxImage.Information);

        public void ShowError(string message) => ShowError(null, message);

        public void ShowError(string title, string message) => MessageService.Show(message, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, title);

        /// <summary>
        /// Error with OK to go on and Cancel to abort; true when the user aborts.
        /// </summary>
        public bool ShowErrorAbort(string message) => MessageService.Show(message, MessageBoxButton.OKCancel, MessageBoxImage.Error, MessageBoxResult.OK) == MessageBoxResult.Cancel;

        /// <summary>
        /// Shared by every open choice: the start folder comes from Folder, the proposed name is
        /// the last part of the path, and a cancelled dialog gives an empty string.
        /// </summary>
        private static string Open(string filter, string file, string title)
        {
            return MessageService.OnUiThread(() =>
            {
                var dialog = new OpenFileDialog { Filter = filter, Title = title, InitialDirectory = Folder(file), FileName = Path.GetFileName(file ?? string.Empty) };
                return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
            });
        }

        private static string Save(string filter, string title)
        {
            return MessageService.OnUiThread(() =>
            {
                var dialog = new SaveFileDialog { Filter = filter, Title = title };
                return dialog.ShowDialog() == true ? dialog.FileName : string.Empty;
            });
        }

        private static string Folder(string path)
        {
            // Null or empty gives no start folder, and an existing folder is used as it is.
            // Anything else is taken as a file path and its folder is used, so C:\books\a.pdf
            // gives C:\books even when the file is missing.
            return string.IsNullOrEmpty(path) ? null : Directory.Exists(path) ? path : Path.GetDirectoryName(path);
        }
    }
}
