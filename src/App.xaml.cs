using System.Windows;

namespace JigsawPuzzle
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string path = null;
            string keyName = null;
            string keyValue = null;
            if (e.Args.Length > 0)
                path = e.Args[0];
            if (e.Args.Length > 1)
                keyName = e.Args[1];
            if (e.Args.Length > 2)
                keyValue = e.Args[2];

            MainWindow window = new MainWindow(path, keyName, keyValue);
            this.MainWindow = window;
            window.Show();
        }
    }
}
