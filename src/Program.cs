namespace PrettyCurves
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            Game game = new Game();
            // Runs the update and render loop, asking for 60 updates per second.
            game.Run(60.0);
        }
    }
}
