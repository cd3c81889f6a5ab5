/*
 * Snaps a rectangle to whole numbers by flooring X and Y and taking the ceiling of width and
 * height, so (1.5, 2.2, 3.1, 4) becomes (1, 2, 4, 4).
 */
using System;
using System.Windows;

namespace GitHub.Extensions
{
    public static class RectExtensions
    {
        public static Rect GetIntegral(this Rect rect)
        {
            return new Rect(
                Math.Floor(rect.X), Math.Floor(rect.Y),
                Math.Ceiling(rect.Width), Math.Ceiling(rect.Height));
        }
    }
}
