using Android.Content;
using AndroidX.RecyclerView.Widget;

namespace SytaNia
{
    // The divider between list rows.
    public class DefaultItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// The context is not stored, and the base decoration behaviour applies unchanged.
        /// </summary>
        public DefaultItemDecoration(Context context)
        {
        }
    }
}
