namespace GitHub.Views
{
    /// <summary>
    /// The window edge or corner being dragged; the values are Windows' WMSZ_ codes.
    /// </summary>
    public enum ResizeDirection
    {
        Left = 1,
        Right = 2,
        Top = 3,
        TopLeft = 4,
        TopRight = 5,
        Bottom = 6,
        BottomLeft = 7,
        BottomRight = 8
    }
}
