using GitHub.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace GitHub.Extensions
{
    public static class WorkingDirectoryFileDiffViewModelExtensions
    {
        /// <summary>
        /// Keeps Added and Deleted lines in order. Null input gives an empty list.
        /// </summary>
        public static IList<DiffLine> GetEditableLines(this IEnumerable<DiffLine> lines)
        {
            if (lines == null)
                return new List<DiffLine>();

            return lines.Where(x => x.Style == DiffLineStyle.Added 
                                 || x.Style == DiffLineStyle.Deleted).ToList();
        }

        /// <summary>
        /// Splits Lines into runs of consecutive Added or Deleted lines, and any other style ends
        /// a run. For example, styles A, D, Context, A give [[A, D], [A]]. viewModel must not be
        /// null.
        /// </summary>
        public static IList<IEnumerable<DiffLine>> GetEditableGroups(this ITextDiffViewModel viewModel)
        {
            var result = new List<IEnumerable<DiffLine>>();

            if (viewModel.Lines == null)
                return result;

            var lines = viewModel.Lines
                .Select(x => {
                    if (x.Style == DiffLineStyle.Added
                        || x.Style == DiffLineStyle.Deleted)
                        return x;

                    return null;
                });

            DiffLine prev = null;
            List<DiffLine> current = null;
            foreach (var line in lines)
            {
                if (line == null && prev == null) {
                    continue;
                }

                if (line != null && prev == null) {
                    current = new List<DiffLine>() { line };
                    prev = line;
                    continue;
                }
                if (line != null) {
                    current.Add(line);
                    prev = line;
                    continue;
                }
                else {
                    result.Add(current);
                    current = null;
                    prev = null;
                }
            }

            // A run that reaches the last line has no later separator, so it is added here.
            if (current != null)
                result.Add(current);

            return result;
        }
    }
}
