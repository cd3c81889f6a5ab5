namespace GitHub.Primitives
{
    /// <summary>
    /// How many commits a branch has that its tracked branch lacks (Ahead), and the reverse (Behind).
    /// </summary>
    public class AheadBehind
    {
        public AheadBehind(int ahead, int behind)
        {
            Ahead = ahead;
            Behind = behind;
        }

        public int Ahead { get; private set; }
        public int Behind { get; private set; }
    }
}
