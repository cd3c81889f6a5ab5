/*
 * Provides a diff view model for files whose contents are not shown inline. It derives an
 * explanation message from the file extension, and it offers a command that opens Windows Explorer
 * at the file through an injected process starter.
 */
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.IO;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.ViewModels
{
    public class BlobDiffViewModel : DiffViewModel<IFileDiff>, IBlobDiffViewModel
    {
        readonly IProcessStarter processStarter;
        #region Display Properties
        readonly ObservableAsPropertyHelper<string> explanationText;
        #endregion Display Properties

        public BlobDiffViewModel(IFileDiff model, IProcessStarter processStarter) : base(model)
        {
            this.processStarter = processStarter;

            // The message is recomputed whenever Model.RelativePath changes, including when
            // TryUpdateModel swaps in a new model.
            explanationText = this.WhenAny(x => x.Model.RelativePath, x => x.Value)
                .Select(relativePath =>
                {
                    var extension = GetFileExtensionSafe(relativePath);
                    // For example, "docs/guide.pdf" gives ".pdf files" and the message "Use an
                    // application that can open .pdf files to view it."; a path without an
                    // extension gives "this file".
                    var friendlyExtension = String.IsNullOrWhiteSpace(extension) ? "this file" : extension + " files";
                    return String.Format(CultureInfo.InvariantCulture,
                        "Use an application that can open {0} to view it.", friendlyExtension);
                })
                .ToProperty(this, x => x.ExplanationMessage);
            
            // The base constructor rejects a null model, so this is true from the start unless a
            // derived class later sets Model to null.
            var openContainingFolderCanExecute = this.WhenAny(x => x.Model, x => x.Value != null);
            OpenContainingFolder = ReactiveCommand.CreateAsyncObservable(openContainingFolderCanExecute, _ => OpenContainingFolderImpl());
        }

        public string ExplanationMessage
        {
            get { return explanationText.Value; }
        }

        public ReactiveCommand<Unit> OpenContainingFolder { get; private set; }

        IObservable<Unit> OpenContainingFolderImpl()
        {
            return Observable.Defer(() =>
            {
                var path = Path.Combine(Model.Repository.LocalWorkingDirectory, Model.RelativePath);
                // If the file exists, Explorer opens its folder with the file selected through
                // /select; otherwise, for example when the file has been deleted, only the
                // containing directory is opened.
                var processArgs = File.Exists(path) ? "/select," + path.DoubleQuoteSafely() : Path.GetDirectoryName(path).DoubleQuoteSafely();

                processStarter.Start("explorer.exe", processArgs);
                return Observable.Return(Unit.Default);
            });
        }
        
        /// <summary>
        /// Returns null for blank paths and for any path where Path.GetExtension throws, which
        /// yields the "this file" wording.
        /// </summary>
        static string GetFileExtensionSafe(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            // Can throw errors from the invoked methods
            // wrap in the widest catch exception we can.
            try
            {
                return Path.GetExtension(relativePath);
            }
            catch
            {
                return null;
            }
        }
    }
}
