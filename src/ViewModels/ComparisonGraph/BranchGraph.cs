/*
 * Models the graph for a single branch and the toolbar buttons shown with it. BranchGraph holds
 * one branch that it never changes. SaveCommits and WithCurrentBranch return a new BranchGraph, or
 * this same instance when nothing applies, so callers must keep the returned graph. WithBaseBranch
 * moves to a ComparisonGraph that keeps this branch as the current one. Button is a value type of
 * display fields built by static factories, and two buttons compare equal when their text,
 * direction, action and icon match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GitHub.Helpers;
using GitHub.Models;

namespace GitHub.ViewModels.ComparisonGraph
{
    public class BranchGraph : IGraph
    {
        readonly IBranch branch;

        public BranchGraph(IBranch branch)
        {
            Ensure.ArgumentNotNull(branch, nameof(branch));
            this.branch = branch;
        }

        public string Command => "drawBranch";

        public IEnumerable<IBranch> Branches => new[] { branch };

        public Optional<IBranch> CurrentBranch => branch.ToOptional();

        /// <summary>
        /// This graph always reports no base branch.
        /// </summary>
        public Optional<IBranch> BaseBranch => Optional.None<IBranch>();

        /// <summary>
        /// A new array is built on each read, so the choice between Publish and Sync reflects the
        /// branch's published state at that moment.
        /// </summary>
        public IEnumerable<Button> Buttons => new[] { Button.PublishOrSyncButton(branch), Button.Compare() };

        public IGraph SaveCommits(IGraph graph, IEnumerable<ICommitModel> commits)
        {
            // Maps an optional SHA to the tail of the commits that starts at the first commit
            // comparing equal to it. For example, commits A, B, C matched on B give [B, C]. No
            // match gives an empty list, which is passed on as null rather than as an empty list.
            Func<Optional<string>, Optional<List<ICommitModel>>> commitsFromSha =
                sha => sha.SelectMany(_ =>
                {
                    var newCommits = commits.SkipWhile(c => c.Sha.FullSha != sha).ToList();
                    return (newCommits.Count == 0 ? null : newCommits).ToOptional();
                });

            var currentBranch = branch;

            // A new graph is built only when commits were found from the branch's NextSha, and it
            // holds the branch returned by WithCommits for those commits.
            var gc =
                from c in commitsFromSha(currentBranch.NextSha.ToOptional())
                select WithCurrentBranch(currentBranch.WithCommits(c).ToOptional());

            // With no NextSha or no matching commits, the result is this same instance rather than
            // a copy.
            return gc.Or(this);
        }

        public IGraph WithCurrentBranch(Optional<IBranch> newBranch)
        {
            // An empty argument leaves this graph as it is; otherwise the result is a fresh
            // single-branch graph.
            return newBranch.If<IGraph>(nBranch => new BranchGraph(nBranch), () => this);
        }

        public IGraph WithBaseBranch(Optional<IBranch> baseBranch)
        {
            // Supplying a base branch turns this into a two-branch ComparisonGraph with this
            // branch as the current one; an empty argument keeps this graph.
            return baseBranch.If<IGraph>(bBranch => new ComparisonGraph(branch, bBranch), () => this);
        }

        public override bool Equals(object obj)
        {
            // Equality and hashing both go through Graph; an obj that is not an IGraph reaches
            // Graph.Equals as null.
            return Graph.Equals(this, obj as IGraph);
        }

        public override int GetHashCode()
        {
            return Graph.GetHashCode(this);
        }
    }

    public struct Button
    {
        public readonly string Text;

        public readonly string Direction;

        public readonly string Action;

        /// <summary>
        /// Newtonsoft.Json writes this field under the name title instead of ToolTip.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public readonly string ToolTip;

        public readonly string Icon;

        public readonly bool Dropdown;

        public readonly bool Disabled;

        public static Button UpdateButton(IBranch @base, IBranch branch)
        {
            // The number of commits on the base branch decides both the disabled state and the
            // tooltip wording.
            var count = @base.Commits.Count();
            var text = String.Format(CultureInfo.InvariantCulture, "Update from {0}", @base.Name);
            var disabled = count == 0;
            // Example: base main with 1 commit and branch feature give "Merge 1 commit from main
            // into feature", and 3 commits give "Merge 3 commits…". With 0 commits the tooltip is
            // "feature is up to date with main" and the button is disabled.
            var toolTip = disabled
                ? String.Format(CultureInfo.InvariantCulture, "{0} is up to date with {1}", branch.Name, @base.Name)
                : String.Format(CultureInfo.InvariantCulture, "Merge {0} commit{1} from {2} into {3}", count, count == 1 ? "" : "s", @base.Name, branch.Name);

            return new Button(text, "left", "update", toolTip, disabled: disabled);
        }

        public static Button PublishOrSyncButton(IBranch branch)
        {
            var publishButton = new Button(
                "Publish",
                "right",
                "sync",
                String.Format(CultureInfo.InvariantCulture, "Publish {0} to the remote", branch.DisplayName),
                "upload");

            var syncButton = new Button(
                "Sync",
                "right",
                "sync",
                String.Format(CultureInfo.InvariantCulture, "Pull changes from and push local changes on {0} to the remote", branch.DisplayName),
                "sync");

            // Both candidates share direction right and action sync, so only the text, tooltip and
            // icon change with IsPublished.
            return branch.IsPublished() ? syncButton : publishButton;
        }

        public static Button ViewBranchButton()
        {
            return new Button(
                "View branch",
                "left",
                "branch",
                "View the history of this branch");
        }

        public static Button Compare()
        {
            return new Button(
                "Compare",
                "left",
                "compare",
                "Select a base branch to compare this branch against",
                dropdown: true);
        }

        public Button(
            string text,
            string direction,
            string action,
            string toolTip = null,
            string icon = null,
            bool dropdown = false,
            bool disabled = false)
        {
            Text = text;
            Direction = direction;
            Action = action;
            ToolTip = toolTip;
            Icon = icon;
            Dropdown = dropdown;
            Disabled = disabled;
        }

        /// <summary>
        /// The comparison is ordinal and ignores ToolTip, Dropdown and Disabled. So an enabled and
        /// a disabled update button from the same base name compare equal, since the text depends
        /// only on that name.
        /// </summary>
        public static bool operator ==(Button a, Button b)
        {
            return string.Equals(a.Text, b.Text, StringComparison.Ordinal) &&
                   string.Equals(a.Direction, b.Direction, StringComparison.Ordinal) &&
                   string.Equals(a.Action, b.Action, StringComparison.Ordinal) &&
                   string.Equals(a.Icon, b.Icon, StringComparison.Ordinal);
        }

        public static bool operator !=(Button a, Button b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // A null obj is rejected first; a boxed Button is then unboxed and compared with the
            // operator above.
            if (ReferenceEquals(null, obj)) return false;
            return obj is Button && this == (Button) obj;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash mixes the same four fields as the equality operator, counting null as
                // 0. It runs unchecked so that multiplying by 397 can wrap instead of throwing.
                var hashCode = (Text != null ? Text.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Direction != null ? Direction.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Action != null ? Action.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Icon != null ? Icon.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
