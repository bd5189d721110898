/*
 * Inflates one AuthenticatorItem row per position and binds the account at that position into its
 * AuthenticatorViewHolder.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using itoken.Droid.View.ViewHolder;
using itoken.Model;

namespace itoken.Droid.Adapter
{
    /// <summary>
    /// One AuthenticatorViewHolder row per account; a tap on a row reports its account.
    /// </summary>
    public class AuthenticatorAdapter : AbstractRecArrayAdapter<Account>
    {
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.AuthenticatorItem, parent, false);
            var holder = new AuthenticatorViewHolder(itemView);
            // The handler reads the holder's account at tap time, so a holder bound again reports
            // its new account; with no listener set, a tap does nothing.
            itemView.Click += (sender, e) => _onItemClickListener?.OnClick(sender, holder.GetAccount());
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((AuthenticatorViewHolder)holder).SetAccount(Get(position));
        }
    }
}
