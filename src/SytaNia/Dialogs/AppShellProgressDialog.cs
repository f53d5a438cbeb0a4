using Android.App;
using Android.Content;

namespace SytaNia.Dialogs
{
    // A dialog the user cannot dismiss, showing what is in progress.
    public class AppShellProgressDialog
    {
        private readonly AlertDialog dialog;

        public AppShellProgressDialog(Context context)
        {
            // Not cancelable, so back press or an outside tap won't close it; only Hide does.
            dialog = new AlertDialog.Builder(context).SetCancelable(false).Create();
        }

        public void SetMessage(string message) => dialog.SetMessage(message);
        public void Show() => dialog.Show();
        public void Hide() => dialog.Hide();
    }
}
