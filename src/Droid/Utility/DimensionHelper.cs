/*
 * Converts dp values to pixels using the context's display density.
 */
using Android.Content;
using Android.Util;

namespace itoken.Droid.Utility
{
    public class DimensionHelper
    {
        private Context _context;

        public DimensionHelper(Context context)
        {
            _context = context;
        }

        public int DpToPixel(int dpValue)
        {
            // Rounds half away from zero because the cast truncates: 3 dp at density 1.5 gives 4.5
            // + 0.5 = 5, and -3 dp gives -5.
            return (int)(dpValue * GetDensity() + (dpValue > 0 ? 0.5f : -0.5f));
        }

        public float GetDensity()
        {
            return _context.Resources.DisplayMetrics.Density;
        }
    }
}
