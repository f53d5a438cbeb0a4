/*
 * Wraps an Android alert builder so callers set a title, a message and buttons, then await Show
 * for the button that was pressed. Each button handler and the dialog's dismiss handler complete
 * one shared task completion source. TrySetResult keeps the first outcome, so the dismissal that
 * follows a button press does not replace it.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace SytaNia.Dialogs
{
    // An alert whose Show() can be awaited for the button the user pressed (Negative when dismissed otherwise).
    public class AsyncDialog
    {
        public enum PosDialogResult
        {
            Positive,
            Negative,
            Neutral
        }

        private readonly AlertDialog.Builder builder;
        /// <summary>
        /// One result per instance: a second Show returns the same task, which may already be
        /// complete.
        /// </summary>
        private readonly TaskCompletionSource<PosDialogResult> result = new TaskCompletionSource<PosDialogResult>();

        public AsyncDialog(Context context)
        {
            builder = new AlertDialog.Builder(context);
        }

        public void SetTitle(int titleId) => builder.SetTitle(titleId);
        public void SetMessage(int messageId) => builder.SetMessage(messageId);
        public void SetMessage(string message) => builder.SetMessage(message);
        public void SetPositiveButton(int textId) => builder.SetPositiveButton(textId, (sender, args) => result.TrySetResult(PosDialogResult.Positive));
        public void SetNegativeButton(int textId) => builder.SetNegativeButton(textId, (sender, args) => result.TrySetResult(PosDialogResult.Negative));
        public void SetNeutralButton(int textId) => builder.SetNeutralButton(textId, (sender, args) => result.TrySetResult(PosDialogResult.Neutral));

        public Task<PosDialogResult> Show()
        {
            var dialog = builder.Create();
            // Any dismissal without a button completes the task with Negative.
            dialog.DismissEvent += (sender, args) => result.TrySetResult(PosDialogResult.Negative);
            dialog.Show();
            return result.Task;
        }
    }
}
