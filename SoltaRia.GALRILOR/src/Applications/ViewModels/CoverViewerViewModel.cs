/*
 * Passes one cover image path to its view through CoverPath and opens that view as a dialog over
 * whatever owner the caller gives, with no result reported back.
 */
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.Views;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
    /// <summary>
    /// Shows one cover image at full size.
    /// </summary>
    public class CoverViewerViewModel : ViewModel<ICoverViewerView>
    {
        public CoverViewerViewModel(ICoverViewerView view, string coverPath) : base(view)
        {
            CoverPath = coverPath;
        }

        public string CoverPath { get; }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }
    }
}
