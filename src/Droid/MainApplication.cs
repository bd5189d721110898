using System.Threading;
using Android.App;

namespace itoken.Droid
{
    /// <summary>
    /// The app's Application class. Its transition timer tells a return from the background apart
    /// from a move between the app's own screens.
    /// </summary>
    [Application]
    public class MainApplication : Application
    {
        private const int MAX_ACTIVITY_TRANSITION_TIME_MS = 2000;

        private Timer _activityTransitionTimer;

        public bool WasInBackground { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();
            Xamarin.Forms.Forms.Init(this, null);
            new App();
        }

        public void StartActivityTransitionTimer()
        {
            _activityTransitionTimer = new Timer(state => WasInBackground = true, null, MAX_ACTIVITY_TRANSITION_TIME_MS, Timeout.Infinite);
        }

        public void StopActivityTransitionTimer()
        {
            _activityTransitionTimer?.Dispose();
            _activityTransitionTimer = null;
            WasInBackground = false;
        }
    }
}
