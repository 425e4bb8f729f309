/*
 * Shows a book in 3D. When a Book3DViewModel becomes the data context, Attach hands it the scene
 * parts it scales and two commands that act on this view, then follows its selected book. ShowBook
 * puts the title on the spine and loads the front cover from its file. IsInit is set only after
 * the parts and commands are in place.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SoltaRia.Common;
using SoltaRia.GALRILOR.Applications.ViewModels;
using SoltaRia.GALRILOR.Applications.Views.BookPresenter;
using SoltaRia.GALRILOR.Domain;

namespace SoltaRia.GALRILOR.Presentation.Views
{
    [Export(typeof(IBook3DView))]
    public partial class Book3DView : UserControl, IBook3DView
    {
        public Book3DView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) => Attach(e.NewValue as Book3DViewModel);
        }

        /// <summary>
        /// Copies the picture of the scene to the clipboard.
        /// </summary>
        public void CreateSnapShotMethod()
        {
            // The picture takes the viewport's current size, truncated to whole pixels, at 96 dpi.
            var bitmap = new RenderTargetBitmap((int)Viewport.ActualWidth, (int)Viewport.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(Viewport);
            Clipboard.SetImage(bitmap);
        }

        public void ResetCamera()
        {
            Turn.Value = 0;
        }

        public void SaveState()
        {
            // The turn of the camera is not kept between runs.
        }

        /// <summary>
        /// Hands the view model the parts it scales to the book, and the commands that act on the view.
        /// </summary>
        private void Attach(Book3DViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }
            viewModel.Model = BookModel;
            viewModel.FrontCover = FrontCoverGroup;
            viewModel.BookSpine = Spine;
            viewModel.ResetCamera = new DelegateCommand(ResetCamera);
            viewModel.CreateSnapShot = new DelegateCommand(CreateSnapShotMethod);
            viewModel.IsInit = true;
            // Only a change of SelectedBook shows a book, so a book already selected before
            // attaching stays unshown until the selection changes.
            viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Book3DViewModel.SelectedBook))
                {
                    ShowBook(viewModel.SelectedBook);
                }
            };
        }

        private void ShowBook(Book book)
        {
            SpineTitle.Text = book?.Title;
            var cover = book?.FrontCoverLocation;
            // A cover path that is empty or points to a missing file clears the brush instead of
            // letting the image load throw.
            if (string.IsNullOrEmpty(cover) || !File.Exists(cover))
            {
                CoverBrush.ImageSource = null;
                return;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file at EndInit and then closes it, so the cover file is not
            // left locked.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(cover);
            image.EndInit();
            CoverBrush.ImageSource = image;
        }
    }
}
