/*
 * Builds each brush and pen once, in static field initialisers that call Solid or Frozen, and
 * freezes it, so one instance can be shared by many elements and threads and can no longer be
 * changed. The fields are grouped by where they are drawn: text, change types, commit list,
 * histogram, diff lines, diff margin and pens. Fields with the same RGB values, such as
 * GitHubErrorBrush and DeletedChangeBrush, are still separate instances. Each pen builds its own
 * brush rather than reusing a brush field.
 */
using System.Windows.Media;

namespace GitHub.UI
{
    /// <summary>
    /// The brushes and pens the code draws with (diffs, change types, text, selection). All are
    /// frozen, so any thread may use them.
    /// </summary>
    public static class GitHubBrushes
    {
        // Text
        public static readonly SolidColorBrush GHTextBrush = Solid(0x33, 0x33, 0x33);
        /// <summary>
        /// Also used as the colour of the directory part of a path in DirectoryColorPathTextBlock.
        /// </summary>
        public static readonly SolidColorBrush GHTextSecondaryBrush = Solid(0x99, 0x99, 0x99);
        /// <summary>
        /// Foreground of ErrorMessageDisplay.
        /// </summary>
        public static readonly SolidColorBrush GitHubErrorBrush = Solid(0xBD, 0x2C, 0x00);
        public static readonly SolidColorBrush DefaultBackgroundBrush = Solid(0xFF, 0xFF, 0xFF);
        public static readonly SolidColorBrush GHBoxActiveSelectionBackgroundBrush = Solid(0x41, 0x83, 0xC4);
        public static readonly SolidColorBrush SelectionBrush = Solid(0xB3, 0xD4, 0xFC);

        // Change types
        public static readonly SolidColorBrush DefaultChangeBrush = Solid(0x99, 0x99, 0x99);
        /// <summary>
        /// Fill of the notification bubble on GitHubTabItem headers.
        /// </summary>
        public static readonly SolidColorBrush NewChangeBrush = Solid(0x55, 0xA5, 0x32);
        public static readonly SolidColorBrush DeletedChangeBrush = Solid(0xBD, 0x2C, 0x00);
        public static readonly SolidColorBrush RenamedChangeBrush = Solid(0x41, 0x83, 0xC4);
        public static readonly SolidColorBrush ConflictedChangeBrush = Solid(0xD2, 0x6B, 0x00);

        // Commit list
        public static readonly SolidColorBrush CommitBackgroundBrush = Solid(0xFF, 0xFF, 0xFF);
        public static readonly SolidColorBrush NewCommitBackgroundBrush = Solid(0xF2, 0xF8, 0xEE);

        // Histogram
        public static readonly SolidColorBrush HistogramOwnerBrush = Solid(0x41, 0x83, 0xC4);
        public static readonly SolidColorBrush HistogramNonOwnerBrush = Solid(0xC6, 0xC6, 0xC6);

        // Diff lines
        public static readonly SolidColorBrush ContextBackground = Solid(0xFF, 0xFF, 0xFF);
        public static readonly SolidColorBrush HeaderBackground = Solid(0xF2, 0xF6, 0xFB);
        public static readonly SolidColorBrush AddedBackground = Solid(0xEA, 0xFF, 0xEA);
        public static readonly SolidColorBrush RemovedBackground = Solid(0xFF, 0xEC, 0xEC);
        public static readonly SolidColorBrush AddedHighlight = Solid(0xA6, 0xF3, 0xA6);
        public static readonly SolidColorBrush RemovedHighlight = Solid(0xF8, 0xCB, 0xCB);
        public static readonly SolidColorBrush AddedForeground = Solid(0x1E, 0x6B, 0x1E);
        public static readonly SolidColorBrush RemovedForeground = Solid(0xA0, 0x1E, 0x1E);
        public static readonly SolidColorBrush SelectedBackground = Solid(0xD6, 0xE6, 0xF7);
        public static readonly SolidColorBrush SelectedHighlightBrush = Solid(0x41, 0x83, 0xC4);
        public static readonly SolidColorBrush UnselectedHighlightBrush = Solid(0xC6, 0xC6, 0xC6);

        // Diff margin (line numbers)
        public static readonly SolidColorBrush ContextMarginBackground = Solid(0xF7, 0xF7, 0xF7);
        public static readonly SolidColorBrush HeaderMarginBackground = Solid(0xE4, 0xEC, 0xF5);
        public static readonly SolidColorBrush AddedMarginBackground = Solid(0xD1, 0xF5, 0xD1);
        public static readonly SolidColorBrush RemovedMarginBackground = Solid(0xF9, 0xD7, 0xD7);
        public static readonly SolidColorBrush MarginForeground = Solid(0xAA, 0xAA, 0xAA);
        public static readonly SolidColorBrush MarginChangedLineForeground = Solid(0x77, 0x77, 0x77);
        public static readonly SolidColorBrush MarginSelectedForeground = Solid(0xFF, 0xFF, 0xFF);

        // Pens
        public static readonly Pen BorderlessPen = Frozen(Brushes.Transparent, 0);
        /// <summary>
        /// Each pen gets a fresh frozen brush from Solid, which is then frozen again together with
        /// the pen.
        /// </summary>
        public static readonly Pen MarginDividerLine = Frozen(Solid(0xE5, 0xE5, 0xE5), 1);
        public static readonly Pen ContextLineBorder = Frozen(Solid(0xEE, 0xEE, 0xEE), 1);
        public static readonly Pen HeaderLineBorder = Frozen(Solid(0xD4, 0xE0, 0xEE), 1);
        public static readonly Pen EditableIncludedLineBorder = Frozen(Solid(0x41, 0x83, 0xC4), 1);
        public static readonly Pen EditableHighlightedLineBorder = Frozen(Solid(0x7A, 0xA9, 0xD8), 1);
        public static readonly Pen EditableAddLineBorder = Frozen(Solid(0xB4, 0xE2, 0xB4), 1);
        public static readonly Pen EditableDeleteLineBorder = Frozen(Solid(0xF1, 0xC0, 0xC0), 1);

        /// <summary>
        /// Every brush field is created here; once frozen, trying to change it throws an
        /// InvalidOperationException.
        /// </summary>
        static SolidColorBrush Solid(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Freezing the pen also fixes its brush and thickness, so the pen can be shared the same
        /// way as the brushes.
        /// </summary>
        static Pen Frozen(Brush brush, double thickness)
        {
            var pen = new Pen(brush, thickness);
            pen.Freeze();
            return pen;
        }
    }
}
