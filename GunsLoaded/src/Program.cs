namespace GunsLoaded
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (GunsLoaded game = new GunsLoaded())
            {
                game.Run();
            }
        }
    }
}
