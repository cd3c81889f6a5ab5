using System.Windows;

namespace GitHub.Extensions.Caliburn
{
    /// <summary>
    /// Interface for locating a view representation of a model.
    /// </summary>
    public interface IPresentationLocator
    {
        /// <summary>
        /// Locates the view for a model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The view.</returns>
        UIElement LocateViewForModel(object model);

        /// <summary>
        /// Creates a binding of the a model to a dependency object view.
        /// </summary>
        /// <param name="model">The model</param>
        /// <param name="view">The view</param>
        void Bind(object model, DependencyObject view);

        /// <summary>
        /// Locates the model for a view.
        /// </summary>
        /// <param name="view">The view</param>
        /// <returns>The model</returns>
        object LocateModelForView(object view);
    }
}
