/*
 * Splits text into inline models: plain text runs, emoji images, and links for issue references
 * and mentions. Translate runs on a background scheduler and walks the regex matches in order. It
 * emits the text between matches as text inlines and turns each match into an image, a hyperlink
 * or text, depending on the emoji cache lookup and the translateLinks flag. The array it returns
 * covers the whole input in its original order.
 */
using System;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using GitHub.Models;
using ReactiveUI;

namespace GitHub.Helpers
{
    [Export(typeof(IInlineTextProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InlineTextProvider : IInlineTextProvider, IEnableLogger
    {
        const string emojiRegex = @"(?<emoji>:[a-z0-9_\-\+]+:)";
        const string userAndOrgRegex = @"[a-zA-Z0-9]+(-[a-zA-Z0-9]+)*";
        const string repositoryNameRegex = @"[\w\.\-]+";
        const string ensurePreviousIsNonWordCharacter = @"(?<=\W|\A)";
        const string ensureNextIsNonWordCharacter = @"(?=[\W]|\Z)";
        const string regexPattern = emojiRegex +
            @"|" + ensurePreviousIsNonWordCharacter +
            @"(" +
            @"(?<id>(" + userAndOrgRegex + @"\/" + repositoryNameRegex + ")?#\\d+)|" +
                    @"(?<mention>@" +
                                userAndOrgRegex +
                           @"(" +
                                @"/" +
                                userAndOrgRegex +
                                ")?)" +
                                @"(?!-)" +
                                ")" +
                                ensureNextIsNonWordCharacter;

        readonly Regex regex = new Regex(regexPattern, RegexOptions.Compiled);

        readonly IEmojiCache emojiCache;

        [ImportingConstructor]
        public InlineTextProvider(IEmojiCache emojiCache)
        {
            Ensure.ArgumentNotNull(emojiCache, "emojiCache");

            this.emojiCache = emojiCache;
        }

        public IObservable<InlineModel[]> Translate(string input, bool translateLinks = true)
        {
            return Observable.Start(() =>
            {
                var fromIndex = 0;
                var inlines = new System.Collections.Generic.List<InlineModel>();
                foreach (Match match in regex.Matches(input))
                {
                    // This is the text between the end of the previous match and this one; it is
                    // empty when two matches touch, and then it is skipped.
                    var chunkCount = match.Index - fromIndex;
                    var chunk = input.Substring(fromIndex, chunkCount);
                    if (chunk.Length > 0)                    {
                        inlines.Add(new TextInlineModel(chunk));
                    }

                    var value = match.Value;
                    if (value.IsEmoji())
                    {
                        // Every colon is removed, so ":+1:" becomes the lookup name "+1".
                        var emojiName = value.Replace(":", "");

                        Uri uri;
                        // An unknown name and a known name with a null uri both fall back to the
                        // original text, colons included.
                        if (!emojiCache.TryGetEmojiImage(emojiName, out uri))
                        {
                            // Unsupported Emoji
                            inlines.Add(new TextInlineModel(value));
                        }
                        else
                        {
                            if (uri == null)
                            {
                                // Missing Emoji
                                inlines.Add(new TextInlineModel(value));
                            }
                            else
                            {
                                // Supported Emoji
                                var imageSource = emojiCache.LoadEmojiResource(uri.ToString());
                                inlines.Add(new ImageInlineModel(imageSource, value));
                            }
                        }
                    }
                    else
                    {
                        // Link!
                        if (translateLinks)
                        {
                            inlines.Add(new HyperlinkInlineModel(value));
                        }
                        else
                        {
                            inlines.Add(new TextInlineModel(value));
                        }
                    }

                    // Moving past the match keeps fromIndex at or below input.Length, which is
                    // what the final Substring relies on.
                    fromIndex = match.Index + match.Length;
                }

                // For example, in "hi @bob!" the match "@bob" sits at index 3 with length 4, so
                // fromIndex is 7 and the remaining text is "!" of length 1.
                var endChunkIndex = input.Length - fromIndex;
                var remaining = input.Substring(fromIndex, endChunkIndex);
                if (remaining.Length > 0)
                {
                    inlines.Add(new TextInlineModel(remaining));
                }

                return inlines.ToArray();
            });
        }
    }
}
