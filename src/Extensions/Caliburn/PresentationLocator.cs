/*
 * Looks up and binds views for models. LocateViewForModel asks FindViewType for the model's view
 * class, which uses a per-model-type cache and scans the assembly lazily, then creates the view.
 * Bind attaches the model to the view and then links each ContentControl host to a ViewConverter.
 * That converter calls LocateAndBind for the property's value, so nested models get their own
 * views the same way. The view-type cache is shared state, guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;

namespace GitHub.Extensions.Caliburn
{
    /// <summary>
    /// Finds a model's view by the view's IViewFor&lt;T&gt; interface: among the program's views, the
    /// one for the most specific T that the model is. Binding follows Caliburn's convention for
    /// content: a ContentControl named after a property of the model shows that property's view.
    /// </summary>
    [Export(typeof(IPresentationLocator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PresentationLocator : IPresentationLocator
    {
        /// <summary>
        /// Keyed by the model's concrete type. A null result is cached too, so a model with no view
        /// is not searched again.
        /// </summary>
        readonly Dictionary<Type, Type> viewTypes = new Dictionary<Type, Type>();
        readonly Lazy<IList<Tuple<Type, Type>>> views;

        public PresentationLocator()
        {
            // Lazy defers the reflection scan until the first lookup. Only this class's own
            // assembly is searched.
            views = new Lazy<IList<Tuple<Type, Type>>>(() => FindViews(typeof(PresentationLocator).Assembly));
        }

        public UIElement LocateViewForModel(object model)
        {
            Ensure.ArgumentNotNull(model, "model");

            var viewType = FindViewType(model.GetType());
            if (viewType == null)
            {
                // A visible placeholder instead of an exception, so the missing view shows up in
                // the UI.
                return new TextBlock
                {
                    Text = string.Format(CultureInfo.InvariantCulture, "Cannot find a view for {0}.", model.GetType())
                };
            }
            // This works because FindViews keeps only classes with a parameterless constructor.
            return (UIElement)Activator.CreateInstance(viewType);
        }

        public void Bind(object model, DependencyObject view)
        {
            var element = view as FrameworkElement;
            if (element != null)
                element.DataContext = model;

            var viewFor = view as IViewFor;
            if (viewFor != null)
                viewFor.ViewModel = model;

            // A null model still clears DataContext and ViewModel above before this returns.
            if (element == null || model == null)
                return;

            foreach (var property in model.GetType().GetProperties().Where(x => x.GetIndexParameters().Length == 0))
            {
                var host = element.FindName(property.Name) as ContentControl;
                // A host whose Content already has a binding keeps it, so a binding set in XAML
                // wins and a second Bind call adds nothing.
                if (host == null || BindingOperations.IsDataBound(host, ContentControl.ContentProperty))
                    continue;

                // The path is resolved against the DataContext, which is the model. The converter
                // builds a new view each time the property's value changes.
                host.SetBinding(ContentControl.ContentProperty, new Binding(property.Name) { Converter = new ViewConverter(this) });
            }
        }

        public object LocateModelForView(object view)
        {
            var viewFor = view as IViewFor;
            if (viewFor != null && viewFor.ViewModel != null)
                return viewFor.ViewModel;

            var element = view as FrameworkElement;
            return element != null ? element.DataContext : null;
        }

        /// <summary>
        /// The view for a model, bound to it; null stays null.
        /// </summary>
        object LocateAndBind(object model)
        {
            if (model == null)
                return null;

            var view = LocateViewForModel(model);
            Bind(model, view);
            return view;
        }

        Type FindViewType(Type modelType)
        {
            lock (viewTypes)
            {
                Type viewType;
                if (viewTypes.TryGetValue(modelType, out viewType))
                    return viewType;

                // Suppose the model implements IFooViewModel, which extends IViewModel, and views
                // exist for both. Both views match here, and the filter below drops the IViewModel
                // one. Two unrelated matching interfaces both survive, and FirstOrDefault then
                // takes whichever comes first in type order.
                var candidates = views.Value.Where(x => x.Item2.IsAssignableFrom(modelType)).ToList();
                // The most specific wins: a view for IFooViewModel over one for IViewModel.
                viewType = candidates
                    .Where(x => !candidates.Any(other => other.Item2 != x.Item2 && x.Item2.IsAssignableFrom(other.Item2)))
                    .Select(x => x.Item1)
                    .FirstOrDefault();
                viewTypes[modelType] = viewType;
                return viewType;
            }
        }

        /// <summary>
        /// Every view class with a parameterless constructor, with the model type it is for.
        /// </summary>
        static IList<Tuple<Type, Type>> FindViews(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still searched.
                types = e.Types.Where(x => x != null).ToArray();
            }

            return types
                .Where(x => x.IsClass && !x.IsAbstract && typeof(UIElement).IsAssignableFrom(x) && x.GetConstructor(Type.EmptyTypes) != null)
                .SelectMany(view => view.GetInterfaces()
                    .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IViewFor<>))
                    .Select(i => Tuple.Create(view, i.GetGenericArguments()[0])))
                .ToList();
        }

        sealed class ViewConverter : IValueConverter
        {
            readonly PresentationLocator locator;

            public ViewConverter(PresentationLocator locator)
            {
                this.locator = locator;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A value that is already an element is shown as it is, and null stays null.
                return value is UIElement ? value : locator.LocateAndBind(value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding is one-way, so there is nothing to convert back.
                throw new NotSupportedException();
            }
        }
    }
}
