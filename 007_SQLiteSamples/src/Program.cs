namespace SQLiteSamples
{
    class Program
    {
        /// <summary>
        /// Migrates the old Access data next to the given database path and upgrades the store's schema.
        /// </summary>
        static void Main(string[] args)
        {
            new SnapONDBtoDPIDB(args[0]).Initialize();
        }
    }
}
