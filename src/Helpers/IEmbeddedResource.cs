namespace GitHub.Helpers
{
    /// <summary>
    /// A text file packaged inside the program's assembly.
    /// </summary>
    public interface IEmbeddedResource
    {
        string GetResourceAsString();
    }
}
