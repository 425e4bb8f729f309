/*
 * Modal window around a list that the view model focuses. Around a batch of item changes, the view
 * model calls BeginInitManual to disable the list and then EndInitManual to refresh and re-enable
 * it.
 */
using System.ComponentModel.Composition;
using System.Windows;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IRetrieveISBNView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RetrieveISBNWindow : Window, IRetrieveISBNView
    {
        public RetrieveISBNWindow()
        {
            InitializeComponent();
        }

        public void FocusFirstControl()
        {
            list.Focus();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        /// <summary>
        /// The list is disabled while the view model changes its items, and shown again afterwards.
        /// </summary>
        public void BeginInitManual()
        {
            list.IsEnabled = false;
        }

        public void EndInitManual()
        {
            // The list is refreshed before it is enabled, so it becomes usable only once it shows
            // the changed items.
            list.Items.Refresh();
            list.IsEnabled = true;
        }
    }
}
