namespace GitHub
{
    /// <summary>
    /// What <see cref="CoreUtility.GetRepositoryInformation"/> found about a working directory's
    /// line endings, judged by the first line break of each text file.
    /// </summary>
    public class HeuristicTreeInformation
    {
        public int FilesWithCrLf { get; set; }
        public int FilesWithLf { get; set; }
    }
}
