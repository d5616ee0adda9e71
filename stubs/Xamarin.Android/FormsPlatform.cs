// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and the activity that loads the Forms application.
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    /// <summary>
    /// Init is empty here, unlike Xamarin.Forms, whose Init sets up the platform.
    /// </summary>
    public static class Forms
    {
        // nothing to set up headlessly: the application captures its main thread itself
        public static void Init(Context activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        // the application's pages are shown by the device from Application.Current
        protected void LoadApplication(Application application)
        {
            application.SendStart();
        }
    }
}
