using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using GitHub.AppStartup;

namespace GitHub
{
    /// <summary>
    /// The program: its entry point starts the bootstrapper once WPF is running.
    /// </summary>
    public class App : Application
    {
        Bootstrapper bootstrapper;

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        public static bool IsInDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        /// <summary>
        /// Loads an image (a pack:// or file address) at once and freezes it, so any thread can use it.
        /// </summary>
        public static BitmapImage CreateBitmapImage(string uri)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(uri, UriKind.RelativeOrAbsolute);
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bootstrapper = new Bootstrapper();
            bootstrapper.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (bootstrapper != null)
                bootstrapper.Dispose();

            base.OnExit(e);
        }
    }
}
