using System.ComponentModel;
using GitHub.Extensions;
using ReactiveUI;

namespace GitHub.ViewModels
{
    /// <summary>
    /// Also IDataErrorInfo, so WPF bindings with ValidatesOnDataErrors can read its validation
    /// errors.
    /// </summary>
    public interface ILoginViewModel : IReactiveObject, IDataErrorInfo, IModalScreen
    {
        /// <summary>
        /// Sub-viewmodel that handles logging in.
        /// </summary>
        ILoginControlViewModel LoginControlViewModel { get; }
    }
}
