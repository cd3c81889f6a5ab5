/*
 * Base class for diff view models that wraps a typed file diff model. Callers can replace the
 * model with a newer diff, but only when its runtime type matches T. The model's paths are used to
 * build a stageable file.
 */
using ReactiveUI;
using GitHub.Helpers;
using GitHub.Models;
using GitHub.RepositoryConnections;

namespace GitHub.ViewModels
{
    public abstract class DiffViewModel<T> : ReactiveObject, IDiffViewModel
        where T : class, IFileDiff
    {
        T model;

        protected DiffViewModel(T model)
        {
            Ensure.ArgumentNotNull(model, "model");
            Model = model;
        }

        public T Model
        {
            get { return model; } 
            protected set { this.RaiseAndSetIfChanged(ref model, value); }
        }

        /// <summary>
        /// Returns false and leaves Model unchanged when newModel is not a T. The call must run on
        /// the UI thread because the setter raises change notifications that bindings observe.
        /// </summary>
        public virtual bool TryUpdateModel(IFileDiff newModel)
        {
            Ensure.ArgumentNotNull(newModel, "model");

            Ensure.OnUIThread("TryUpdateModel");

            var statusModel = newModel as T;
            if (statusModel != null)
            {
                Model = statusModel;
                return true;
            }

            return false;
        }

        public virtual IStageable GetStageable()
        {
            // Both the current and the old relative path are passed, so a renamed file carries its
            // original path.
            return new FileToStage(Model.RelativePath, Model.OldRelativePath);
        }
    }
}
