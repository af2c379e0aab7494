namespace NorvoVio.Shared
{
    /// <summary>
    /// Values that identify this program to the shared services (error log, updates).
    /// </summary>
    public static class Repository
    {
        /// <summary>
        /// The lab program's ID in the error log.
        /// </summary>
        public const int ProgramID = 2;
    }
}
