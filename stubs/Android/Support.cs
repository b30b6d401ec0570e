// Stand-in for the Android Support v7 AppCompat library: AppCompatActivity, an Activity like any other here.
namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
