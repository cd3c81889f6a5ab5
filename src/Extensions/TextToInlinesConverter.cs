/*
 * Turns a sequence of InlineModel items into WPF Inline elements. Emoji images become sized image
 * containers, links become Hyperlinks that post their text on the ReactiveUI message bus when
 * clicked, and plain text becomes Runs. Input that is not an IEnumerable<InlineModel>, and models
 * of any other kind, produce no element rather than an error.
 */
using GitHub.Helpers;
using GitHub.Models;
using GitHub.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Shell;
using ReactiveUI;

namespace GitHub.Extensions
{
    public class TextToInlinesConverter : GitHub.UI.ValueConverterMarkupExtension<TextToInlinesConverter>
    {
        public bool UseTooltips { get; set; }
        public Thickness EmojiImageMargin { get; set; }

        public TextToInlinesConverter()
        {
            UseTooltips = true;
            // The negative bottom margin moves the 20-pixel emoji image down 4 pixels relative to
            // the line.
            EmojiImageMargin = new Thickness(0, 0, 0, -4);
        }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Enumerable.Empty<Inline>();

            var source = value as IEnumerable<InlineModel>;

            if (source == null)
                return Enumerable.Empty<Inline>();

            // ToArray builds new Inline objects on every Convert call, and the Where drops the
            // nulls that MapToElement returns for unrecognised models.
            return source
                .Select(MapToElement)
                .Where(x => x != null)
                .ToArray();
        }

        Inline MapToElement(InlineModel arg)
        {
            var emojiInline = arg as ImageInlineModel;

            if (emojiInline != null)
            {
                var image = emojiInline.Image;

                // Without an image, the tooltip text is shown as plain text instead.
                if (image == null)
                    return new Run(emojiInline.Tooltip);

            	var emojiImage = new EmojiImage { Width = 20, Height = 20, Margin = EmojiImageMargin };

                if (UseTooltips)
                {
                    emojiImage.ToolTip = emojiInline.Tooltip;
                }

                emojiImage.SetSource(image);
                return new InlineUIContainer(emojiImage);
            }

            var linkInline = arg as HyperlinkInlineModel;

            if (linkInline != null)
            {
                var hyperlink = new Hyperlink(new Run(linkInline.Text));
                // The link text is kept in Tag so the static click handler can read it back from
                // the sender without a closure.
                hyperlink.Tag = linkInline.Text;
                hyperlink.Click += FireMessage;
                return hyperlink;
            }

            var textInline = arg as TextInlineModel;

            if (textInline != null)
            {
                return new Run(textInline.Text);
            }

            return null;
        }

        private static void FireMessage(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            if (link == null)
                return;

            var url = (string)link.Tag;
            // Subscribers to the "LinkClicked" contract receive the link text as the URL; the
            // converter itself opens nothing.
            MessageBus.Current.SendMessage<string>(url, "LinkClicked");
		}
    }
}
