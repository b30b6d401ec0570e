/*
 * Shows a swipeable four-slide introduction on first launch and hands off to MainActivity
 * afterwards. IntroActivity reads a first-launch flag from Prefs, attaches MyViewPagerAdapter to a
 * ViewPager and registers _viewPagerPageChangeListener. The adapter inflates one slide per entry
 * of the activity's layouts array. On each page selection the listener redraws the dot indicator
 * through addBottomDots and relabels the buttons, so layouts, dotsLayout and both buttons must be
 * assigned in OnCreate before either helper uses them. Skip, or Next on the last slide, clears the
 * flag and starts MainActivity.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using Java.Lang;
using Android.Runtime;

namespace ElriRix
{
    [Activity(Label = "ElriRix", MainLauncher = true, Icon = "@drawable/icon")]
    public class IntroActivity : Activity
    {
        public ViewPager viewPager;
        public MyViewPagerAdapter myViewPagerAdapter;
        public LinearLayout dotsLayout;
        public TextView[] dots;
        public int[] layouts;
        public Button btnSkip, btnNext;

        public Prefs prefs;
        private _viewPagerPageChangeListener viewPagerPageChangeListener;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.AddFlags(WindowManagerFlags.Fullscreen);
            prefs = (App.getApp() as App).getPrefs();
            viewPagerPageChangeListener = new _viewPagerPageChangeListener(this);
            // Returning users skip the slides: launchHomeScreen starts MainActivity and finishes
            // this activity.
            if (!prefs.isFirstTimeLaunch())
            {
                launchHomeScreen();
                Finish();
            }
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                Window.DecorView.SystemUiVisibility = StatusBarVisibility.Hidden;
            }

            SetContentView(Resource.Layout.activity_intro);
            viewPager = (ViewPager)FindViewById(Resource.Id.view_pager);
            dotsLayout = (LinearLayout)FindViewById(Resource.Id.layoutDots);
            btnSkip = (Button)FindViewById(Resource.Id.btn_skip);
            btnNext = (Button)FindViewById(Resource.Id.btn_next);
            layouts = new int[]  {
                 Resource.Layout.intro_slide1,
                 Resource.Layout.intro_slide2,
                 Resource.Layout.intro_slide3,
                 Resource.Layout.intro_slide4};
            // Draws the indicator for page 0 up front, since OnPageSelected only fires when a
            // later page is selected.
            addBottomDots(0);
            changeStatusBarColor();
            myViewPagerAdapter = new MyViewPagerAdapter(this);
            viewPager.Adapter = myViewPagerAdapter;
            viewPager.AddOnPageChangeListener(viewPagerPageChangeListener);

            btnSkip.Click += delegate
            {
                launchHomeScreen();
            };

            btnNext.Click += delegate
            {
                // From index 1 this yields 2 and pages forward; on the last slide, index 3, it
                // yields 4, which equals layouts.Length and launches the home screen instead.
                int current = getItem(+1);
                if (current < layouts.Length)
                {
                    viewPager.CurrentItem = current;
                }
                else
                {
                    launchHomeScreen();
                }
            };
        }

        /// <summary>
        /// Rebuilds the whole indicator on every call: it clears dotsLayout, adds one red TextView
        /// per slide, then colours the one at currentPage blue. currentPage must lie within 0 to
        /// layouts.Length - 1 or the indexing throws.
        /// </summary>
        public void addBottomDots(int currentPage)
        {
            dots = new TextView[layouts.Length];
            TypedArray colorsActive = Resources.ObtainTypedArray(Resource.Array.array_dot_active);
            int[] colorsActiveValues = new int[colorsActive.Length()];
            for (int i = 0; i < colorsActive.Length(); i++)
            {
                colorsActiveValues[i] = colorsActive.GetColor(i, 0);
            }
            // A TypedArray must be recycled once read so the shared instance can be reused.
            colorsActive.Recycle();
            int[] colorsActive2 =
                Resources.GetIntArray(Resource.Array.array_dot_active);
            int[] colorsInactive2 =
                Resources.GetIntArray(Resource.Array.array_dot_inactive);
            dotsLayout.RemoveAllViews();
            for (int i = 0; i < dots.Length; i++)
            {
                dots[i] = new TextView(this);
                dots[i].TextFormatted = Html.FromHtml("&#8226;");
                dots[i].TextSize = 35;
                dots[i].SetTextColor(Color.Red);
                dotsLayout.AddView(dots[i]);
            }

            // Guards an empty layouts array, where there is no dot to highlight.
            if (dots.Length > 0)
            {
                dots[currentPage].SetTextColor(Color.Blue);
            }
        }

        /// <summary>
        /// Returns the page index offset from the current one by i with no bounds check; the caller
        /// compares the result with layouts.Length.
        /// </summary>
        int getItem(int i)
        {
            return viewPager.CurrentItem + i;
        }

        void launchHomeScreen()
        {
            // Clearing the flag first makes every later OnCreate take the returning-user path.
            prefs.setFirstTimeLaunch(false);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();

        }


        private void changeStatusBarColor()
        {
            // Setting the status bar colour needs API 21 or later, so older versions keep the
            // default bar.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {

                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                Window.SetStatusBarColor(Android.Graphics.Color.Transparent);

            }
        }

    }

    /// <summary>
    /// Holds the activity so that page selection can update its dots and buttons; the two scroll
    /// callbacks are required by the interface but do nothing.
    /// </summary>
    class _viewPagerPageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        IntroActivity _introActivity;

        public _viewPagerPageChangeListener(IntroActivity introActivity)
        {
            _introActivity = introActivity;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageSelected(int position)
        {
            _introActivity.addBottomDots(position);
            // On the final slide (index 3 of four) Next shows the start label and Skip is hidden.
            // Any other slide restores both, which matters when the user swipes back.
            if (position == _introActivity.layouts.Length - 1)
            {
                _introActivity.btnNext.Text = _introActivity.GetString(Resource.String.start);
                _introActivity.btnSkip.Visibility = ViewStates.Gone;
            }
            else
            {
                _introActivity.btnNext.Text = _introActivity.GetString(Resource.String.next);
                _introActivity.btnSkip.Visibility = ViewStates.Visible;
            }
        }



    }
    /// <summary>
    /// Supplies one page per layout resource and takes its Count from the activity's layouts array,
    /// so that array must be set before the adapter is attached.
    /// </summary>
    public class MyViewPagerAdapter : PagerAdapter
    {
        private LayoutInflater layoutInflater;
        IntroActivity _introActivity;
        public override int Count
        {
            get
            {
                return _introActivity.layouts.Length;
            }
        }

        public MyViewPagerAdapter(IntroActivity introActivity)
        {
            _introActivity = introActivity;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            layoutInflater = (LayoutInflater)_introActivity.GetSystemService("layout_inflater");
            // Inflates without attaching (false), adds the view itself, and returns the view as
            // the page key that IsViewFromObject compares against.
            View view = layoutInflater.Inflate(_introActivity.layouts[position], container, false);
            container.AddView(view);
            return view;
        }



        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectt)
        {
            // The object is the same view returned from InstantiateItem, so removing it detaches
            // the page the pager is discarding.
            View view = (View)objectt;
            container.RemoveView(view);
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object objectValue)
        {
            return view == objectValue;
        }
    }

}
