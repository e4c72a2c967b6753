/*
 * Builds the main window from up to three optional command-line arguments, in order an image
 * folder, a BGM folder and a BGM file, leaving any missing one null, then shows it.
 */
using System.Windows;

namespace JigsawPuzzle
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string imageFolder = null;
            string bgmFolder = null;
            string bgmFile = null;
            if (e.Args.Length > 0)
                imageFolder = e.Args[0];
            if (e.Args.Length > 1)
                bgmFolder = e.Args[1];
            if (e.Args.Length > 2)
                bgmFile = e.Args[2];

            MainWindow window = new MainWindow(imageFolder, bgmFolder, bgmFile);
            this.MainWindow = window;
            window.Show();
        }
    }
}
