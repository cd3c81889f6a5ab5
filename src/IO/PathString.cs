using System.IO;

namespace GitHub.IO
{
    /// <summary>
    /// A file-system path that combines with further parts and passes for a string both ways.
    /// </summary>
    public class PathString
    {
        readonly string path;

        public PathString(string path)
        {
            this.path = path;
        }

        public PathString Combine(string relativePath)
        {
            return new PathString(Path.Combine(path, relativePath));
        }

        public static implicit operator string(PathString pathString)
        {
            return pathString == null ? null : pathString.path;
        }

        public static implicit operator PathString(string path)
        {
            return path == null ? null : new PathString(path);
        }

        public override string ToString()
        {
            return path;
        }
    }
}
