using Android.Views;

namespace SytaNia.Utils
{
    /// <summary>
    /// Attaching the inflated view is left to the caller; the parent only supplies layout
    /// parameters.
    /// </summary>
    public static class ViewUtils
    {
        // A layout inflated for the parent, not yet attached to it.
        public static View Inflate(LayoutInflater inflater, int layoutId, ViewGroup parent) => inflater.Inflate(layoutId, parent, false);
    }
}
