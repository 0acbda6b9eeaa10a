// Stand-in helper shared by the stand-ins and the phone host: the app's data folder
// ($APPTRAINER_DATA, else ~/.local/share/AppTrainer), where the cache, settings and files live.
namespace Stubs
{
    public static class DataFolder
    {
        public static string Path
        {
            get
            {
                var path = System.Environment.GetEnvironmentVariable("APPTRAINER_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".local", "share", "AppTrainer");
                }
                System.IO.Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
