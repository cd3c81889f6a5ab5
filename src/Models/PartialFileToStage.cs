/*
 * Turns a text diff in which individual lines are marked for inclusion into a unified patch and
 * stages it through a repository connection. Stage defers the work until subscription. It builds a
 * whole-file patch for "added" or "new" files and a per-hunk patch otherwise. When the file has an
 * old path, staging that path is chained after the patch. For tracked files, each hunk header is
 * rewritten so its new-side start and length match the lines kept, and hunks with no included line
 * are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using GitHub.Extensions;
using GitHub.Helpers;
using GitHub.RepositoryConnections;
using GitHub.ViewModels;

namespace GitHub.Models
{
	public class PartialFileToStage : IStageable
	{
		readonly string changeType;
		public string ChangeType { get { return changeType; } }

		readonly string relativePath;
		public string RelativePath { get { return relativePath; } }

		readonly List<ViewModels.DiffLine> diffLines;

		readonly string oldRelativePath;

		public PartialFileToStage(ITextFileDiff file)
		{
			Ensure.ArgumentNotNull(file, nameof(file));

			changeType = file.ChangeType;
			relativePath = file.RelativePath;
			oldRelativePath = file.OldRelativePath;
			diffLines = file.Lines;
		}

		public IObservable<Unit> Stage(IExclusiveRepositoryConnection repositoryConnection)
		{
			// Because of the deferral, the patch is built from the Include flags as they are at
			// each subscription, not when Stage is called.
			return Observable.Defer(() =>
			{
				var isNewFile = changeType == "added" || changeType == "new";
				var patch = isNewFile ? GeneratePatchForNewFile() : GeneratePatchForTrackedFile();

				IObservable<Unit> ret = repositoryConnection.StagePatch(patch);

				if (oldRelativePath != null)
				{
					ret = ret.ContinueAfter(() => repositoryConnection.StagePath(oldRelativePath));
				}

				return ret;
			});
		}

		string GeneratePatchForTrackedFile()
		{
			var diffBuilder = new DiffBuilder();

			diffBuilder.WriteFormat("diff --git a/{0} b/{0}", relativePath);
			diffBuilder.WriteFormat("--- a/{0}", relativePath);
			diffBuilder.WriteFormat("+++ b/{0}", relativePath);

			// IndexOf locates each header by DiffLine equality and takes the first equal line. The
			// hunk then runs from the next line up to the following header or the end of the list.
			var hunkHeaderLines = diffLines.Where(x => x.Style == DiffLineStyle.Header).ToList();

			foreach (var hunkHeaderLine in hunkHeaderLines)
			{
				var currentLine = hunkHeaderLine;

				var headerStart = diffLines.IndexOf(currentLine);
				var entryStart = headerStart + 1;

				//Get all lines of this particular hunk
				var linesForCurrentDiff = diffLines.Skip(entryStart).TakeWhile(x => x.Style != DiffLineStyle.Header).ToList();

				// True here means no line of the hunk is included, so the whole hunk is left out
				// of the patch.
				var hasUnincludedLines = linesForCurrentDiff.All(x => !x.Include);

				if (hasUnincludedLines)
					continue;

				//Get all the lines we have decided to include for this hunk
				var linesForFinalDiff = linesForCurrentDiff.Where(x =>
					x.Style == DiffLineStyle.Context ||
					x.Style == DiffLineStyle.Deleted ||
					(x.Style == DiffLineStyle.Added && x.Include)).ToList();


				//Work out how many lines we're going to miss out due to user input
				var missingLinesCount = diffLines.Take(entryStart).Count(x => !x.Include && x.Style == DiffLineStyle.Deleted)
					- diffLines.Take(entryStart).Count(x => !x.Include && x.Style == DiffLineStyle.Added);

				// The shift counts every line before this hunk: each excluded deletion adds one
				// and each excluded addition subtracts one. For example, two excluded deletions
				// and one excluded addition earlier give +1. From header "@@ -10,4 +12,5 @@", the
				// new start 12 then becomes 13.
				var newLineStart = Regex.Match(currentLine.Text, @"\+\d{1,}").Groups[0].Value;

				//Where our edited file starts
				var newLineStartString = newLineStart.Replace("+", "");
				// If the header holds no "+number", the match value is empty and int.Parse throws
				// FormatException.
				var newLineStartInt = int.Parse(newLineStartString, CultureInfo.InvariantCulture);

				//Add the offset from our missing lines
				newLineStartInt = newLineStartInt + missingLinesCount;

				//Check whether lines we're including contains a single +/- modification across two liness
				var linesAdded = linesForFinalDiff.Where(x => x.Style == DiffLineStyle.Added && x.Include).ToList();
				var linesRemoved = linesForFinalDiff.Where(x => x.Style == DiffLineStyle.Deleted && x.Include).ToList();

				// Exactly one included addition and one included deletion are written as a compact
				// one-line hunk. Any other mix keeps the kept lines and rewrites the original
				// header.
				if (linesAdded.Count() == 1 && linesRemoved.Count() == 1)
				{
					var removedRow = linesRemoved.First();
					var addedRow = linesAdded.First();

					WriteSingleLinePatch(diffBuilder, newLineStartInt, removedRow, addedRow);
				}
				else
				{
					WriteMultiLinePatch(linesForFinalDiff, newLineStartInt, currentLine, diffBuilder);
				}
			}

			return diffBuilder.ToString();
		}

		string GeneratePatchForNewFile()
		{
			var diffBuilder = new DiffBuilder();

			var lines = diffLines.GetEditableLines().Where(x => x.Include).ToList();

			diffBuilder.WriteFormat("diff --git a/{0} b/{0}", relativePath);
			// A new file has no old side, so the patch declares a regular file mode and /dev/null
			// as its source.
			diffBuilder.Write("new file mode 100644");
			diffBuilder.Write("--- /dev/null");
			diffBuilder.WriteFormat("+++ b/{0}", relativePath);
			// The new-side count equals the number of "+" lines written; for example, three
			// included lines give "@@ -0,0 +1,3 @@".
			diffBuilder.WriteFormat("@@ -0,0 +1,{0} @@", lines.Count());

			foreach (var item in lines)
			{
				diffBuilder.Write("+" + item.Text);
			}

			return diffBuilder.ToString();
		}

		static void WriteMultiLinePatch(List<ViewModels.DiffLine> linesForFinalDiff,
			int newLineStartInt,
			ViewModels.DiffLine currentLine,
			DiffBuilder diffBuilder)
		{
			//How many lines have we added or removed (exluding offline EOFNL warnings)?
			var linesRemovedCount = linesForFinalDiff.Count(x => x.Style == DiffLineStyle.Deleted && x.Include);
			var offlineWarnings = linesForFinalDiff.Count(x => x.IsEofWarning);
			// The new-side length counts every kept line except included deletions and end-of-file
			// warnings. For example, five kept lines with one included deletion and one warning
			// give 3.
			var linesEffectedCount = linesForFinalDiff.Count - linesRemovedCount - offlineWarnings;

			//Last two chars are the number of lines edited in the original change
			var lineCounts = string.Format(CultureInfo.InvariantCulture, "{0},{1} @@", newLineStartInt, linesEffectedCount);

			// Only the "n,m @@" just before the closing marker matches, so the old side is
			// untouched. For example, "@@ -10,4 +12,5 @@" becomes "@@ -10,4 +13,3 @@". A header
			// without a comma count does not match and stays unchanged.
			var header = Regex.Replace(currentLine.Text, @"\d{1,},\d{1,} @@", lineCounts);

			diffBuilder.Write(header);

			foreach (var included in linesForFinalDiff)
			{
				diffBuilder.Write(included);
			}
		}

		static void WriteSingleLinePatch(DiffBuilder diffBuilder,
			int newLineStartInt,
			ViewModels.DiffLine removedRow,
			ViewModels.DiffLine addedRow)
		{
			// Both sides share one start and an implied length of one, for example "@@ -13 +13
			// @@". Only the removed and added rows follow, with no context lines.
			diffBuilder.WriteFormat("@@ -{0} +{0} @@", newLineStartInt);

			diffBuilder.Write(removedRow);
			diffBuilder.Write(addedRow);
		}
	}
}
