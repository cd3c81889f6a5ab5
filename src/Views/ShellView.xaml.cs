/*
 * Code-behind for the main borderless window, which ties a ShellViewModel to its chrome, its modal
 * dialogs and its transient undo banner. The constructor forwards key presses to the message bus,
 * listens for clone requests and drop-shadow changes, picks a taskbar progress backend, throttles
 * placement saves and registers a handler that shows an undo flash and confirms it on its own.
 * Loaded then starts the embedded browser engine and appends six dialog views, each shown through
 * its IsShowing flag. UpdateDwmBorder runs again on activation, deactivation, state changes and
 * shadow changes to decide whether the fallback border is shown. Window placement is restored in
 * OnSourceInitialized and saved while closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Shell;
using CefSharp;
using ReactiveUI;
using ReactiveUI.Xaml;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.UI;
using GitHub.ViewModels;
using NLog;
using Application = System.Windows.Application;
using BooleanToVisibilityConverter = GitHub.UI.BooleanToVisibilityConverter;
using Cursors = System.Windows.Input.Cursors;

namespace GitHub.Views
{
    public partial class ShellView : Window, IShellView, IViewFor<ShellViewModel>, IEnableLogger
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backs the ViewModel property with a null default, so it stays null until the DataContext
        /// is first set.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof (ShellViewModel), typeof (ShellView), new PropertyMetadata(null));

        /// <summary>
        /// Gives the cursor shown for each of the eight resize directions. Resize indexes this map
        /// only after matching one of its eight border rectangles, so the lookup always finds a
        /// key.
        /// </summary>
        private readonly Dictionary<ResizeDirection, Cursor> resizeCursors = new Dictionary<ResizeDirection, Cursor>
        {
            {ResizeDirection.Bottom, Cursors.SizeNS},
            {ResizeDirection.Top, Cursors.SizeNS},
            {ResizeDirection.Left, Cursors.SizeWE},
            {ResizeDirection.Right, Cursors.SizeWE},
            {ResizeDirection.TopLeft, Cursors.SizeNWSE},
            {ResizeDirection.TopRight, Cursors.SizeNESW},
            {ResizeDirection.BottomLeft, Cursors.SizeNESW},
            {ResizeDirection.BottomRight, Cursors.SizeNWSE}
        };

        /// <summary>
        /// Lazy runs the probe at most once per process, on the first Value read in a constructor,
        /// and every later ShellView reuses the result. It is true only when the COM instance is
        /// created without throwing, and false selects the no-op taskbar manager.
        /// </summary>
        internal static readonly Lazy<bool> taskBarItemInfoSafeToUse = new Lazy<bool>(() =>
        {
            // See https://gitter.im/libgit2/libgit2sharp/archives/2014/08/30 for the larger context
            // The tl;dr is that creating a TaskbarItemInfo object when you don't have a message loop
            // has a high chance of causing you to crash down the line. BUT! It turns out that running
            // the won't-be-used code in a try block is OK. Now go touch 6 kittens because that's how
            // you make sure what you're doing is kosher!
            bool ret;
            try
            {
                var guid = new Guid("56FDF344-FD6D-11d0-958A-006097C9A090");
                // Getting the type by class ID is not the test on its own; the CreateInstance call
                // is, and an exception from either step lands in the catch and yields false.
                var t = Type.GetTypeFromCLSID(guid);
                Activator.CreateInstance(t);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        });

        /// <summary>
        /// The helper is kept in this field so the object stays referenced. It is assigned in both
        /// branches of the taskbar check and is never read in this class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823", Justification = "We create this object for its side-effects, and assign it here to avoid " +
                                                                             "a warning about an unused result from new()")]
        GlobalProgressHelper progressHelper;

        [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "Fix it later")]
        public ShellView()
        {
            InitializeComponent();

            // Keeps ViewModel in step with DataContext. The cast throws if the new DataContext is
            // neither null nor a ShellViewModel.
            DataContextChanged += (s, e) => ViewModel = (ShellViewModel) e.NewValue;

            // HACK: For some reason, the commands don't get routed globally
            // when the focus is on the menu items in a ListBox. I vaguely
            // remember that ReactiveEvent used to do this automatically but
            // that's no longer the case, hence this hack.
            PreviewKeyDown += (s, e) =>
            {
                // Up and Down on a focused ListBoxItem are left to the list for item navigation.
                // Every other key press goes out on the message bus as the raw KeyEventArgs.
                if (Keyboard.FocusedElement is ListBoxItem
                    && (e.Key == Key.Up || e.Key == Key.Down))
                {
                    return;
                }

                MessageBus.Current.SendMessage(e);
            };

            // Sets the fallback border's first visibility before any Activated or Deactivated
            // event has fired.
            UpdateDwmBorder();


            // A non-empty clone request brings this window to the front, and null or empty names
            // are ignored.
            MessageBus.Current
                .Listen<string>("RepositoryToClone")
                .Where(x => !string.IsNullOrEmpty(x))
                .Subscribe(_ => Activate());

            // Listen to the WindowDropShadowChanged message
            MessageBus.Current
                .Listen<Unit>("WindowDropShadowChanged")
                .Subscribe(_ => UpdateDwmBorder());

            // At one point, the taskbar Windows API acted as a static, application-wide object,
            // meaning that you could have non-main windows set their taskbar info and muddy the
            // waters.
            //
            // Now it looks more like a normal object but there's some code in
            // TaskbarItemInfo.Set() that still synchronizes weirdly with the process's main window,
            // so we'll continue to be careful about creating this object on a non-main window.
            if (taskBarItemInfoSafeToUse.Value)
            {
                // Attaching the TaskbarItemInfo to this window lets the progress helper drive
                // taskbar progress through the wrapper.
                var tbii = new TaskbarItemInfo();
                SetValue(TaskbarItemInfoProperty, tbii);

                progressHelper = new GlobalProgressHelper(this, MessageBus.Current, new TaskbarManagerWrapper(tbii));
            }
            else
            {
                progressHelper = new GlobalProgressHelper(this, MessageBus.Current, new NoopTaskbarManager());
            }

            // re-bind this on IsActive because the border blends visually with
            // a Window that has focus
            Activated += (s, e) => UpdateDwmBorder();
            Deactivated += (s, e) => UpdateDwmBorder();
            Loaded += ShellView_Loaded;

            // Size and move events are merged and throttled, so a save happens only after 5 quiet
            // seconds. For example, a 3-second drag is saved once, 5 seconds after the last event.
            // Because the value compared is width times height, a later move with no resize gives
            // the same value and is filtered out, though OnClosing still saves it. A zero area is
            // skipped.
            Observable
                .Merge<EventArgs>(this.Events().SizeChanged, this.Events().LocationChanged)
                .Throttle(TimeSpan.FromSeconds(5), RxApp.MainThreadScheduler)
                .Select(_ => ActualWidth * ActualHeight)
                .DistinctUntilChanged()
                .Where(x => x > 0.0)
                .Subscribe(_ => WindowPlacement.SavePlacement(this, Properties.Settings.Default));

            // Handing this to the main-thread scheduler makes it run after the constructor has
            // finished, not inline.
            RxApp.MainThreadScheduler.Schedule(() => VisualStateManager.GoToElementState(LayoutRoot, "Base", false));
            // Wires the cancel button to the view model's cancel-modal command.
            this.BindCommand(ViewModel, vm => vm.CancelModalViewCommand, v => v.cancelModalViewButton);

            // A left click on the modal backdrop goes to the same cancel command as the button.
            modalBackgroundRectangle.Events().PreviewMouseLeftButtonDown
                .Subscribe(_ => ViewModel.CancelModalViewCommand.TryExecute(null));

            // The banner starts collapsed, and only the UndoUserError handler below makes it
            // visible.
            undoFlashView.Visibility = Visibility.Collapsed;
            // For each UndoUserError, the banner gets the error as its view model and is animated
            // in. The handler returns a stream of the recovery result chosen.
            UserError.RegisterHandler((UndoUserError ex) => {
                undoFlashView.ViewModel = ex;
                undoFlashView.Visibility = Visibility.Visible;
                VisualStateManager.GoToElementState(LayoutRoot, "UndoFlash", true);

                // Whichever recovery option fires first animates the layout back to Base. One
                // second later the banner is collapsed, which gives the transition time to play
                // before it disappears.
                ex.RecoveryOptions.Merge().Subscribe(_ => {
                    VisualStateManager.GoToElementState(LayoutRoot, "Base", true);
                    Observable.Timer(TimeSpan.FromSeconds(1), RxApp.MainThreadScheduler)
                        .Subscribe(__ => undoFlashView.Visibility = Visibility.Collapsed);
                });

                // NB: Instead of doing a grand dismissal scheme, just wait
                // until the user actually does something, and then dismiss it.
                // If we set it to auto dismissal and the user hit undo after
                // a long delay, it would be pretty disorienting.
                var anyUIAction = this.Events().PreviewKeyUp.SelectUnit()
                    .Merge(this.Events().PreviewMouseUp.SelectUnit())
                    .SelectMany(_ => Observable.Timer(TimeSpan.FromMilliseconds(250), RxApp.MainThreadScheduler).SelectUnit());

                // Confirms the undo on its own: after 5 seconds it waits for the first key or
                // mouse release plus 250 ms, or for 20 more seconds, whichever comes first, and
                // then runs Ok. Input in the first 5 seconds does not count, because anyUIAction
                // is subscribed only once that timer fires. For example, a click at 8 s confirms
                // at about 8.25 s, and an idle user is confirmed at 25 s. DoUndo ends the chain,
                // and Ok runs only if it can execute.
                Observable.Timer(TimeSpan.FromSeconds(5), RxApp.MainThreadScheduler)
                    .SelectMany(_ => anyUIAction.Take(1).Amb(Observable.Timer(TimeSpan.FromSeconds(20), RxApp.MainThreadScheduler).SelectUnit())).TakeUntil(ex.DoUndo)
                    .Where(x => ex.Ok.CanExecute(null))
                    .Subscribe(_ => ex.Ok.Execute(null));

                // Each recovery option is mapped to its own RecoveryResult when invoked, and the
                // results are merged into one stream handed back to the UserError caller.
                return ex.RecoveryOptions.Select(x => x.Select(_ => x.RecoveryResult.Value)).Merge();
            });
        }

        /// <summary>
        /// A failed CEF start is only logged, and the dialog views are added either way.
        /// </summary>
        void ShellView_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Cef.Initialize(new CefSettings()))
            {
                log.Error("Failed to initialize CEF.");
            }

            // NB: this needs to be here instead of in .xaml to ensure binding order.
            {
                // Each block binds a dialog's DataContext to one property of the window's
                // DataContext and its Visibility to that dialog's IsShowing. The Collapsed
                // fallback keeps a dialog hidden while the path does not resolve. Each view is
                // appended to LayoutRoot, so with equal ZIndex it draws above the content declared
                // in XAML.
                var v = new DialogView();
                v.SetBinding(DataContextProperty, new Binding("Dialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing"){
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }

            {
                var v = new ProgressView();
                v.SetBinding(DataContextProperty, new Binding("ProgressDialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing"){
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }

            {
                var v = new PasswordView();
                v.SetBinding(DataContextProperty, new Binding("PasswordDialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing") {
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }

            {
                var v = new TwoFactorView();
                v.SetBinding(DataContextProperty, new Binding("TwoFactorDialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing") {
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }

            {
                var v = new CertificateErrorView();
                v.SetBinding(DataContextProperty, new Binding("CertificateDialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing") {
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }

            {
                // Added last, so with equal ZIndex an error dialog draws above any other dialog
                // open at the same time.
                var v = new ErrorDialogView();
                v.SetBinding(DataContextProperty, new Binding("ErrorDialog"));
                v.SetBinding(VisibilityProperty,
                    new Binding("IsShowing") {
                        Converter = new BooleanToVisibilityConverter(),
                        Mode = BindingMode.OneWay,
                        FallbackValue = Visibility.Collapsed
                    });
                LayoutRoot.Children.Add(v);
            }
        }

        /// <summary>
        /// A fixed answer for IShellView: this window always asks for progress to be shown.
        /// </summary>
        public bool ShouldShowProgress { get { return true; } }

        /// <summary>
        /// Hidden keeps the focus border's layout space, so toggling it with ShowDragBorder does
        /// not shift the layout.
        /// </summary>
        public void HideDragBorder()
        {
            windowFocusBorder.Visibility = Visibility.Hidden;
        }

        public void ShowDragBorder()
        {
            windowFocusBorder.Visibility = Visibility.Visible;
        }

        void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [DebuggerStepThrough]
        void HandlePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held the cursor is left alone, so a resize in progress
            // keeps its resize cursor. Because this preview handler runs before the rectangles'
            // MouseMove, hovering a border still ends on the resize cursor.
            if (Mouse.LeftButton == MouseButtonState.Pressed) return;

            Cursor = Cursors.Arrow;
        }

        [DebuggerStepThrough]
        void HandleRectangleMouseMove(object sender, MouseEventArgs e)
        {
            // Hovering only sets the cursor, and the resize starts from the mouse-down handler
            // below.
            Resize(sender as Rectangle);
        }

        [DebuggerStepThrough]
        void HandleRectanglePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Resize(sender as Rectangle, true);
        }

        void Minimize(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Runs on every state change, and Minimized is treated the same as Normal, as not
        /// maximized.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            WindowResized(WindowState == WindowState.Maximized);
        }

        void Resize(Rectangle borderRectangle, bool doResize = false)
        {
            ResizeDirection direction;

            // The sender is matched by reference against the eight named border rectangles. A null
            // sender, such as a failed cast, or any other element returns without touching the
            // cursor.
            if (borderRectangle == top) direction = ResizeDirection.Top;
            else if (borderRectangle == bottom) direction = ResizeDirection.Bottom;
            else if (borderRectangle == left) direction = ResizeDirection.Left;
            else if (borderRectangle == right) direction = ResizeDirection.Right;
            else if (borderRectangle == topLeft) direction = ResizeDirection.TopLeft;
            else if (borderRectangle == topRight) direction = ResizeDirection.TopRight;
            else if (borderRectangle == bottomLeft) direction = ResizeDirection.BottomLeft;
            else if (borderRectangle == bottomRight) direction = ResizeDirection.BottomRight;
            else return;

            Cursor = resizeCursors[direction];

            if (doResize)
            {
                // Hands the resize in the chosen direction to BorderlessWindowBehavior.
                BorderlessWindowBehavior.Resize(this, direction);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                // Placement is restored once the window handle exists, before the window is first
                // shown.
                WindowPlacement.RestorePlacement(this, Properties.Settings.Default);
            }
            catch (System.Configuration.ConfigurationErrorsException ex)
            {
                // The settings file is treated as corrupt only when the inner exception is also a
                // configuration error. In that case the file is deleted, the settings reloaded, a
                // new process started and this one shut down. Any other configuration error is
                // logged and rethrown with its stack intact.
                var configEx = ex.InnerException as System.Configuration.ConfigurationErrorsException;
                if (configEx != null)
                {
                    log.Warn("Your configuration has been hosed by something external, the defaults will be restored the next time the application starts", ex);
                    var filename = configEx.Filename;
                    File.Delete(filename);
                    Properties.Settings.Default.Reload();

                    log.Info("Restarting the application, apologies for any inconvenience");
                    System.Windows.Forms.Application.Restart();
                    Application.Current.Shutdown();
                }
                else
                {
                    log.Error("Something unexpected happened when reading the configuration", ex);
                    throw;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Placement is saved before base.OnClosing raises Closing, so it is saved even if a
            // handler then cancels the close.
            WindowPlacement.SavePlacement(this, Properties.Settings.Default);

            base.OnClosing(e);
        }

        void Restore(object sender, RoutedEventArgs e)
        {
            // Normal becomes Maximized, while Maximized or Minimized becomes Normal.
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        void UpdateDwmBorder()
        {
            // When maximized, the fallback border is always hidden, whatever the DWM settings.
            if (WindowState == WindowState.Maximized)
            {
                noDwmBorder.Visibility = Visibility.Hidden;
                return;
            }

            var dwmEnabled = BorderlessWindowBehavior.IsDwmEnabled;
            var dropShadow = BorderlessWindowBehavior.IsDropShadowEnabled;

            // The border is hidden only when DWM composition and drop shadow are both on and the
            // window is active. For example, with DWM on, shadow on and the window inactive, it is
            // shown.
            noDwmBorder.Visibility = dwmEnabled && dropShadow && IsActive ? Visibility.Hidden : Visibility.Visible;
        }

        // NB: This method is to workaround the fact that Visibility does not
        // OneWay bind if its FallbackValue is Visibility.Collapsed
        [DebuggerStepThrough]
        void WindowResized(bool maximized)
        {
            // Exactly one of the Maximize and Restore buttons is visible, and the frame grid stops
            // taking mouse input while maximized.
            MaximizeButton.Visibility = maximized ? Visibility.Hidden : Visibility.Visible;
            RestoreButton.Visibility = maximized ? Visibility.Visible : Visibility.Hidden;

            frameGrid.IsHitTestVisible = !maximized;

            UpdateDwmBorder();
        }

        public ShellViewModel ViewModel
        {
            // The as-cast gives null if the stored value is not a ShellViewModel.
            get { return GetValue(ViewModelProperty) as ShellViewModel; }
            set { SetValue(ViewModelProperty, value); }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value that is not a ShellViewModel is stored as null instead of throwing.
            set { ViewModel = value as ShellViewModel; }
        }
    }
}
