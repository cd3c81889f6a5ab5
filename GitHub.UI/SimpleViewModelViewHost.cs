using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace GitHub.UI
{
    /// <summary>
    /// Shows the view for ViewModel, and nothing while ViewModel is null. The view is made by
    /// LocateView; by default that is a new instance of the view class (in the view model's
    /// assembly or the entry assembly) implementing IViewFor&lt;T&gt; for the most specific T the
    /// view model is, with its ViewModel and DataContext set to the view model. Without such a
    /// class the view model itself is shown (as text, unless a data template applies).
    /// </summary>
    public class SimpleViewModelViewHost : ContentControl
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(object), typeof(SimpleViewModelViewHost),
            new PropertyMetadata(null, (d, e) => ((SimpleViewModelViewHost)d).Content = e.NewValue == null ? null : LocateView(e.NewValue)));

        static readonly Dictionary<Type, Type> viewTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Makes the view for a view model. The program may replace it at start-up.
        /// </summary>
        public static Func<object, object> LocateView { get; set; } = LocateViewByInterface;

        public object ViewModel
        {
            get { return GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        static object LocateViewByInterface(object viewModel)
        {
            var viewType = FindViewType(viewModel.GetType());
            if (viewType == null)
                return viewModel;

            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;
            ((IViewFor)view).ViewModel = viewModel;
            return view;
        }

        static Type FindViewType(Type viewModelType)
        {
            lock (viewTypes)
            {
                Type viewType;
                if (viewTypes.TryGetValue(viewModelType, out viewType))
                    return viewType;

                var candidates = new[] { viewModelType.Assembly, Assembly.GetEntryAssembly() }
                    .Where(assembly => assembly != null)
                    .Distinct()
                    .SelectMany(LoadableTypes)
                    .Where(type => type.IsClass && !type.IsAbstract && typeof(FrameworkElement).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    .Select(type => new { View = type, ViewModel = ViewModelTypeOf(type) })
                    .Where(x => x.ViewModel != null && x.ViewModel.IsAssignableFrom(viewModelType))
                    .ToList();
                // The most specific wins: a view for IFooViewModel over one for IViewModel.
                viewType = candidates
                    .Where(x => !candidates.Any(other => other.ViewModel != x.ViewModel && x.ViewModel.IsAssignableFrom(other.ViewModel)))
                    .Select(x => x.View)
                    .FirstOrDefault();
                viewTypes[viewModelType] = viewType;
                return viewType;
            }
        }

        static Type ViewForInterface(Type viewType)
        {
            return viewType.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>));
        }

        static Type ViewModelTypeOf(Type viewType)
        {
            var viewFor = ViewForInterface(viewType);
            return viewFor == null ? null : viewFor.GetGenericArguments()[0];
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }
}
