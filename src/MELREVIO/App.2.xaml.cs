using Prism.Unity;
using Xamarin.Forms.Xaml;

namespace MELREVIO
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Static, so one instance outlives any App instance for the whole process.
        /// </summary>
        private static AppSettings _as = new AppSettings();
    }
}
