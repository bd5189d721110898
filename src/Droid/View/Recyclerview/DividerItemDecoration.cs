/*
 * Draws a horizontal divider under each visible child of a RecyclerView. The drawable comes from
 * the theme's listDivider attribute or from a given resource, while height and left inset are set
 * through properties; a child can supply its own inset by carrying a DecorationAttr as its tag.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;

namespace itoken.Droid.View.Recyclerview
{
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        private static readonly int[] ATTRS =
        {
            Android.Resource.Attribute.ListDivider
        };

        private readonly Drawable _divider;

        public DividerItemDecoration(Context context)
        {
            // Index 0 matches the single entry in ATTRS, and the styled-attribute array must be
            // recycled once read.
            var a = context.ObtainStyledAttributes(ATTRS);
            _divider = a.GetDrawable(0);
            a.Recycle();
        }

        public DividerItemDecoration(Context context, int resId)
        {
            _divider = ContextCompat.GetDrawable(context, resId);
        }

        public int DividerHeight { get; set; }

        public int PaddingLeft { get; set; }

        public override void OnDraw(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            var left = parent.PaddingLeft + PaddingLeft;
            var right = parent.Width - parent.PaddingRight;
            var childCount = parent.ChildCount;
            for (var i = 0; i < childCount; i++)
            {
                var child = parent.GetChildAt(i);
                var lp = (RecyclerView.LayoutParams) child.LayoutParameters;
                var top = child.Bottom + lp.BottomMargin;
                // Follows the child's vertical translation so dividers move with animated items; a
                // translation of 2.6 px becomes 3.
                var translation = (int) (child.TranslationY + 0.5f);
                top += translation;
                // Height comes only from DividerHeight, so with its default of 0 the divider has
                // no height.
                var bottom = top + DividerHeight;
                var childLeft = left;
                if (child.Tag is DecorationAttr attr)
                {
                    // The tag's inset replaces the PaddingLeft property rather than adding to it.
                    childLeft = parent.PaddingLeft + attr.GetPaddingLeft();
                }

                _divider.SetBounds(childLeft, top, right, bottom);
                _divider.Draw(c);
            }
        }

        public interface DecorationAttr
        {
            int GetPaddingLeft();
        }
    }
}
