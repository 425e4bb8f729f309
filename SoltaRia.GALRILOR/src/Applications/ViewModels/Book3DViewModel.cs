/*
 * A view model, exported through MEF, that sizes a 3D book model to the selected book's
 * measurements and can show the same 3D view full screen. Setting SelectedBook or IsAlbum calls
 * SetSizeofBook. That method does nothing until IsInit is true, and then replaces the scale
 * transforms on Model, FrontCover and BookSpine. FullScreenMethod detaches the 3D view from the
 * book presenter, opens a full-screen dialog bound to this view model, and restores both view
 * models' state when the dialog call returns.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using SoltaRia.GALRILOR.Applications.Controllers;
using SoltaRia.GALRILOR.Applications.Views;
using SoltaRia.GALRILOR.Applications.Views.BookPresenter;
using SoltaRia.GALRILOR.Domain;
using System.Waf.Applications;
using SoltaRia.GALRILOR.Applications.ViewModels.BookPresenter;
using IBook3DView = SoltaRia.GALRILOR.Applications.Views.BookPresenter.IBook3DView;

namespace SoltaRia.GALRILOR.Applications.ViewModels
{
	[Export]
	public class Book3DViewModel : System.Waf.Applications.ViewModel<IBook3DView>
	{
		private ICommand resetCamera;
		private ICommand createSnapShot;
		private ICommand fullScreen;
		private bool isnotFullScreen;
		private IBook3DView presenter;
		private Book selectedBook;
		private double scaleY;
		private double scaleZ;
		private double scaleX;
		private Model3DGroup frontCover;
		private ModelVisual3D model;
		private bool isAlbum;
		private Viewport2DVisual3D bookSpin;
		private bool isInit;

		[ImportingConstructor]
		public Book3DViewModel(IBook3DView view)
			: base(view)
		{
			// IsNotFullScreen starts true, and FullScreen is the only command created here.
			// ResetCamera and CreateSnapShot stay null until something assigns them.
			isnotFullScreen = true;
			FullScreen = new DelegateCommand(FullScreenMethod);
		}

		public ICommand ResetCamera
		{
			get { return resetCamera; }
			set
			{
				// Only ResetCamera skips the notification when the same command is assigned again;
				// the other command setters raise it on every assignment.
				if (resetCamera != value)
				{
					resetCamera = value; 
					RaisePropertyChanged("ResetCamera"); 
					
				}
			}
		}

		public ICommand CreateSnapShot
		{
			get { return createSnapShot; }
			set
			{
				createSnapShot = value; 
				RaisePropertyChanged("CreateSnapShot");
				
			}
		}

		public ICommand FullScreen
		{
			get { return fullScreen; }
			set
			{
				fullScreen = value; 
				RaisePropertyChanged("FullScreen");
				
			}
		}

		public bool IsNotFullScreen
		{
			get { return isnotFullScreen; }
			set
			{
				isnotFullScreen = value; 
				RaisePropertyChanged("IsNotFullScreen");
				
			}
		}

		private void FullScreenMethod()
		{
			try
			{
				var bookPresenter = ApplicationController.Container.GetExportedValue<ShellViewModel>().BookPresenter;
				if (bookPresenter != null)
				{
					ViewModels.BookPresenter.BookViewModel bookViewModel = bookPresenter.GetViewModel<ViewModels.BookPresenter.BookViewModel>();
					if (bookViewModel != null)
					{
						// When the main book view is showing the 3D view, its Presenter is cleared
						// before this view model's Presenter takes ViewCore, so the view is bound
						// in one place at a time.
						if (bookViewModel.BookPresenterView == BookPresenterView.Book3D)
						{
							bookViewModel.Presenter = null;
						}
						IsNotFullScreen = false;
						var view = ApplicationController.Container.GetExportedValue<IFullScreen3DView>();
						Presenter = ViewCore;
						
						view.DataContext = this;
						view.ShowDialog(ApplicationController.Container.GetExportedValue<ShellViewModel>().View);
						// These lines undo the set-up above once the dialog call returns:
						// Presenter is cleared and IsNotFullScreen goes back to true.
						Presenter = null;
						IsNotFullScreen = true;
						// The book view model was only detached in the Book3D case, so only that
						// case reassigns Book3D to its BookPresenterView.
						if (bookViewModel.BookPresenterView == BookPresenterView.Book3D)
						{
							bookViewModel.BookPresenterView = BookPresenterView.Book3D;
						}
						
					}
				}

			}
			catch (Exception ex)
			{
				// Any exception, including a failed container lookup, is shown as an error and not
				// rethrown. If it happens after IsNotFullScreen was set to false, that value and
				// Presenter are left as they were.
				ApplicationController.Container.GetExportedValue<System.Waf.Applications.Services.IMessageService>().ShowError(ex.Message);
			}
		}

		public IBook3DView Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value; 
				RaisePropertyChanged("Presenter");
				
			}
		}

		public Book SelectedBook
		{
			get { return selectedBook; }
			set
			{
				if (selectedBook != value)
				{
					selectedBook = value; 
					RaisePropertyChanged("SelectedBook");

                    // IsVisible is computed from SelectedBook, so its change is raised here by
                    // hand.
                    RaisePropertyChanged("IsVisible");
					SetSizeofBook();
					
				}
			}
		}

	

		public Boolean IsVisible
		{
			get { return !(SelectedBook == null); }
		}

		public double ScaleY
		{
			get { return scaleY; }
			set
			{
				scaleY = value;
				RaisePropertyChanged("ScaleY");
			}
		}

		public double ScaleZ
		{
			get { return scaleZ; }
			set
			{
				scaleZ = value;
				RaisePropertyChanged("ScaleZ");
			}
		}

		public double ScaleX
		{
			get { return scaleX; }
			set
			{
				scaleX = value; 
				RaisePropertyChanged("ScaleX");
				
			}
		}

		public Model3DGroup FrontCover
		{
			get { return frontCover; }
			set
			{
				frontCover = value; 
				RaisePropertyChanged("FrontCover");
				
			}
		}

		public ModelVisual3D Model
		{
			get { return model; }
			set
			{
				model = value; 
				RaisePropertyChanged("Model");
				
			}
		}

		public bool IsAlbum
		{
			get { return isAlbum; }
			set
			{
				if (isAlbum != value)
				{
					isAlbum = value; 
					RaisePropertyChanged("IsAlbum");

					SetSizeofBook();
					
				}
			}
		}

		
		public Viewport2DVisual3D BookSpine
		{
			get { return bookSpin; }
			set
			{
				bookSpin = value; 
				RaisePropertyChanged("BookSpine");
				
			}
		}

		/// <summary>
		/// Setting IsInit does not call SetSizeofBook, so sizing first happens on the next
		/// SelectedBook or IsAlbum change.
		/// </summary>
		public bool IsInit
		{
			get { return isInit; }
			set
			{
				isInit = value; RaisePropertyChanged("IsInit");
			}
		}
		/// <summary>
		/// Both branches dereference Model, FrontCover and BookSpine, so these must be assigned
		/// before IsInit is set true. Every call builds new transforms and assigns them, which
		/// keeps scales from earlier books from accumulating.
		/// </summary>
		private void SetSizeofBook()
		{
			if (!IsInit) return;
			if (SelectedBook == null) return;

			if (SelectedBook.Width != null && SelectedBook.Height != null && SelectedBook.Width > 0 && SelectedBook.Height > 0)
			{
				#region meassures

				// A missing length gives z and z2 of 0, and a zero ScaleZ flattens the model along
				// that axis.
				var widthCM = SelectedBook.Width != null ? SelectedBook.Width.Value : 0;
				var heightCM = SelectedBook.Height != null ? SelectedBook.Height.Value : 0;
				var lenghtCM = SelectedBook.Lenght != null ? SelectedBook.Lenght.Value : 0;

				var transform = new Transform3DGroup();
				var modelScale = new ScaleTransform3D();

				double y = 0;
				double y2 = 1;

				double z = 0;

				double z2 = 1;

				double x = 0;

				double x2 = 1;
				try
				{
				

					y = (widthCM/100);

					z = (lenghtCM/100);
					x = (heightCM/100);
					y2 = y/7;
					
				}
				catch
				{
					y = (widthCM/100);

					z = (lenghtCM/100);
					x = (heightCM/100);
					y2 = y/7; 
				}


				// The axes are scaled differently: Y is a seventh of width/100, Z is length/100
				// divided by 9.1, and X is height/100 divided by 1.5689.
				z2 = z/(9.1);
				x2 = x/(1.5689);
				modelScale.ScaleZ = z2;
				modelScale.ScaleY = y2;
				modelScale.ScaleX = x2;

				#endregion

			
				var frontCoverScale = new ScaleTransform3D();

				frontCoverScale.ScaleZ = z2;
				frontCoverScale.ScaleY = y2;
				// The front cover gets 0.58 of the model's X scale, while the published ScaleX
				// below uses 0.6.
				frontCoverScale.ScaleX = x2*0.58;
				var spineTransform = new Transform3DGroup();
				var spineScale = new ScaleTransform3D();
				// The spine gets the same fixed translation and matrix in both branches; only its
				// scale child follows the book's size.
				var spineMatrix = new Matrix3D(1.00246, 1.19502E-07, 0, 0, -9.7966E-08, 0.821798, 0, 0, 0, 0, 1, 0, -0.746504,
																 -0.068, 0.0123667, 1);
				var spineTranslation = new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0.117842, 2.50453, -2.06309, 1);
				var spineTranslationTransform =  new MatrixTransform3D(spineTranslation);
				var spineMatrixTransform =  new MatrixTransform3D(spineMatrix);
				spineScale.ScaleZ = z2;
				spineScale.ScaleY = y2;
				spineScale.ScaleX = x2;
				// Transform3DGroup applies its children in order, so the spine is translated, then
				// put through spineMatrix, and scaled last. Reordering them moves the spine.
				spineTransform.Children.Add(spineTranslationTransform);
				spineTransform.Children.Add(spineMatrixTransform);
				spineTransform.Children.Add(spineScale);

				BookSpine.Transform = spineTransform;

				FrontCover.Transform = frontCoverScale;

				transform.Children.Add(modelScale);

				Model.Transform = transform;

				// The computed scales are also exposed through ScaleX, ScaleY and ScaleZ, which
				// raise change notifications.
				ScaleY = y2;
				ScaleZ = z2;
				ScaleX = x2*0.6;
			}
			else
			{
				// Fallback when width or height is missing or not positive: only the X axis
				// follows the page count, and Y and Z stay at 1.
				double page = 0;

				double page2 = 1;

				if (SelectedBook.Pages > 0)
				{
					var value = SelectedBook.Pages.ToString();
					// The page count is turned into a double through its string form. For example,
					// 200 pages gives 200/4.5/100 ≈ 0.444, so page2 ≈ 0.283 and ScaleX ≈ 0.170.
					if (double.TryParse(value, out page))
					{
						page = (page/4.5)/100;
						page2 = page/1.5689;
					}
				}
				else if (double.TryParse("100", out page))
				{
					page = (page/4.5)/100;
					page2 = page/(1.5689);
				}

				var transform = new Transform3DGroup();
				var modelScale = new ScaleTransform3D();
				modelScale.ScaleZ = 1;
				modelScale.ScaleY = 1;
				modelScale.ScaleX = page2;
				transform.Children.Add(modelScale);

				Model.Transform = transform;

				var frontCoverScale = new ScaleTransform3D();

				frontCoverScale.ScaleZ = 1;
				frontCoverScale.ScaleY = 1;
				frontCoverScale.ScaleX = page2 * 0.6;
				FrontCover.Transform = frontCoverScale;

				var spineTransform = new Transform3DGroup();
				var spineScale = new ScaleTransform3D();
				var spineMatrix = new Matrix3D(1.00246, 1.19502E-07, 0, 0, -9.7966E-08, 0.821798, 0, 0, 0, 0, 1, 0, -0.746504,
																 -0.068, 0.0123667, 1);
				var spineTranslation = new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0.117842, 2.50453, -2.06309, 1);
				var spineTranslationTransform = new MatrixTransform3D(spineTranslation);
				var spineMatrixTransform = new MatrixTransform3D(spineMatrix);
				spineScale.ScaleZ = 1;
				spineScale.ScaleY = 1;
				spineScale.ScaleX = page2;
				spineTransform.Children.Add(spineTranslationTransform);
				spineTransform.Children.Add(spineMatrixTransform);
				spineTransform.Children.Add(spineScale);

				BookSpine.Transform = spineTransform;
				ScaleY = 1;
				ScaleZ = 1;
				ScaleX = page2 * 0.6;

			}
		}
	}
}
