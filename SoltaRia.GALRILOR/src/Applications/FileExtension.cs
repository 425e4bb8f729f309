using System;
using System.Waf.Foundation;

namespace SoltaRia.GALRILOR.Applications
{
    /// <summary>
    /// Represent a FileExtension
    /// </summary>
    public class FileExtension : Model
    {
        private string extensionName;
        private bool isChecked;

        /// <summary>
        /// Extension Name attribute
        /// </summary>
        public string ExtensionName
        {
            get { return extensionName; }
            set
            {
                // No change notification is raised here, so bound views of ExtensionDotName and
                // DisplayName do not refresh when this is set.
                extensionName = value;
            }
        }

        /// <summary>
        /// Is Checked Attribute
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                // Notification is raised even when the value is unchanged.
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Returns the extension dot name
        /// </summary>
        public string ExtensionDotName
        {
            get
            {
                // Bare name "pdf" gives ".pdf"; a null name gives just ".".
                return string.Format(".{0}", ExtensionName);
            }
        }

        /// <summary>
        /// Return the display name as the extension caps
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Throws when ExtensionName is null; upper-casing uses the current culture.
                return ExtensionName.ToUpper();
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Used as the text of an item when no template is set.
            return string.Format("FileType: {0}", ExtensionName);
        }
    }
}
