using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Reactive.Linq;
using System.Text.RegularExpressions;

namespace GitHub.IO
{
    /// <summary>
    /// While checking out, git hands files tracked by Git LFS to its smudge filter, which
    /// downloads them and reports "Filtering content: 40% (2/5)" (git) or "Downloading LFS
    /// objects: 40% (2/5)" (git-lfs). Those downloads are the last tenth of the bar, so a
    /// checkout of many LFS files does not sit at the value git had reached.
    /// </summary>
    [Export(typeof(IGitLfsSmudgeTail))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SmudgeTail : IGitLfsSmudgeTail
    {
        static readonly Regex smudgeRegex = new Regex(@"^(Filtering content|Downloading LFS objects):\s+(\d+)%", RegexOptions.CultureInvariant);

        public IObservable<ProgressResult> Tail(IObservable<ProgressResult> progress)
        {
            return progress.Select(result =>
            {
                var match = smudgeRegex.Match(result.ProgressText ?? string.Empty);
                if (!match.Success)
                {
                    return result;
                }
                var percent = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                return new ProgressResult(Math.Max(result.ProgressValue, 90 + percent / 10), result.ProgressText);
            });
        }
    }
}
