/*
 * Around a given row of a diff, finds the unbroken run of context and deleted lines containing
 * that row, and returns its first and last indices as a tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GitHub.ViewModels;

namespace GitHub
{
    public static class LineCommitExtensions
    {
        public static Tuple<int, int> ResolveNearestHunk(this List<DiffLine> diffLines, int row)
        {
            var max = diffLines.Count - 1;
            var index = (max) - row;

           Func<DiffLine,bool> f = l => l.Style == DiffLineStyle.Context || l.Style == DiffLineStyle.Deleted;

            // Walks upward from the row. With styles [Added, Context, Deleted, Context, Added] and
            // row 2, the upward walk stops at index 1 and the downward walk at index 3, giving (1,
            // 3).
            var newer = diffLines.AsEnumerable().Reverse().Skip(index).TakeWhile(f).LastOrDefault();
            var newidx = newer == null ? 0 : diffLines.IndexOf(newer);

            var older = diffLines.Skip(row).TakeWhile(f).LastOrDefault();
            // If the row itself is an added line, both walks are empty and the result falls back
            // to (0, max).
            var oldidx = older == null ? max : diffLines.IndexOf(older);

            return Tuple.Create(newidx, oldidx);
        }
    }
}
