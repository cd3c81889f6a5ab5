namespace GitHub.Helpers
{
    /// <summary>
    /// Helper to make it easier to migrate users to the shared cache
    /// </summary>
    public interface ISharedCacheMigrator
    {
        /// <summary>
        /// This moves existing cached data into the shared cache.
        /// </summary>
        void Migrate();
    }
}
