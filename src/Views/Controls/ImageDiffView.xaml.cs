/*
 * Shows the view model's image in an image control. While the control is active, it refreshes
 * whenever the Image property changes and caps the control's size at the image's own width and
 * height.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using GitHub.ViewModels;
using ReactiveUI;

namespace GitHub.Views.Controls
{
    public partial class ImageDiffView : UserControl, IViewFor<IImageDiffViewModel>
    {
        public ImageDiffView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                // WhenAny follows the whole ViewModel.Image path, so replacing the view model also
                // pushes its image. The subscription is disposed on deactivation.
                d(this
                .WhenAny(x => x.ViewModel.Image, x => x.Value)
                .Subscribe(x =>
                {
                    if (x == null)
                    {
                        // Clearing the source leaves MaxHeight and MaxWidth at the previous
                        // image's values.
                        ContentAsImage.Source = null;
                    }
                    else
                    {
                        ContentAsImage.Source = x;
                        ContentAsImage.MaxHeight = x.Height;
                        ContentAsImage.MaxWidth = x.Width;
                    }
                }));
            });
        }

        public IImageDiffViewModel ViewModel
        {
            get { return GetValue(ViewModelProperty) as IImageDiffViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = value as IImageDiffViewModel; }
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IImageDiffViewModel), typeof(ImageDiffView), new PropertyMetadata());
    }
}
