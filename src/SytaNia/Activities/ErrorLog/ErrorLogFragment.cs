/*
 * Shows one category of stored log entries and lets the user filter them by level and share them.
 * OnCreateView reads the LogType from the arguments, sets up the list and starts LoadLogs.
 * LoadLogs queries the log service using the level stored under the "LogLevelDisplay" preference.
 * Picking a level in the popup saves it, rebuilds the options menu and reloads. Each share action
 * first writes a file to the app's external files folder, either a text dump of the loaded logs or
 * a database copy. It then sends that file through a share chooser as a FileProvider content URI.
 */
using Android.Content;
using AndroidX.AppCompat.App;
using Android.Views;
using Android.OS;
using AndroidX.AppCompat.Widget;
using System.Text;
using SytaNia.Dialogs;
using AndroidX.Fragment.App;
using System;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;
using LSRetail.Omni.Infrastructure.Data.SQLite.Logs;
using Java.IO;
using Java.Nio.Channels;
using System.Collections.Generic;
using System.IO;
using AndroidX.RecyclerView.Widget;
using Android.Net;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using AndroidX.Core.Content;
using SytaNia.Utils;

namespace SytaNia.Activities.ErrorLog
{
    public class ErrorLogFragment : Fragment, PopupMenu.IOnMenuItemClickListener
    {
        /// <summary>
        /// Starts empty, so exporting before a load finishes writes a file with no entries; a
        /// successful load replaces the whole list.
        /// </summary>
        private List<Log> logs = new List<Log>();
        private LogType logType;
        private LogService logService;
        private ErrorLogAdapter adapter;
        private RecyclerView logRecyclerView;

        /// <summary>
        /// Sets no arguments, so a fragment created here falls back to AppShell in OnCreateView.
        /// </summary>
        public static ErrorLogFragment NewInstance()
        {
            return new ErrorLogFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The service and the log type are set on every view creation, before LoadLogs uses
            // them.
            logService = new LogService(new LogRepository());

            if (Arguments != null && Arguments.ContainsKey("LogType"))
                logType = (LogType)Arguments.GetInt("LogType");
            else
                logType = LogType.AppShell;

            // Without this flag, the fragment's OnCreateOptionsMenu and OnOptionsItemSelected are
            // not called.
            HasOptionsMenu = true;

            var view = ViewUtils.Inflate(inflater, Resource.Layout.error_log_fragment, null);
            logRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.logRecyclerView);
            logRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));
            logRecyclerView.HasFixedSize = true;
            logRecyclerView.AddItemDecoration(new DefaultItemDecoration(Activity));
            adapter = new ErrorLogAdapter(ItemClicked);
            logRecyclerView.SetAdapter(adapter);

            LoadLogs();

            return view;
        }

        /// <summary>
        /// Being async void, this method is not awaited by its callers, so the list fills in when
        /// the query completes. With no stored preference, the level defaults to Error. A failed
        /// query leaves logs and the adapter unchanged and shows an OK-only message dialog.
        /// </summary>
        private async void LoadLogs()
        {
            LogLevel level = (LogLevel)PreferenceUtils.GetInt(Activity, "LogLevelDisplay", (int)LogLevel.Error);

            try
            {
                logs = await logService.GetAsync(level, logType);
                adapter.SetItems(logs);
            }
            catch (Exception)
            {
                AsyncDialog dialog = new AsyncDialog(Activity);
                dialog.SetPositiveButton(Resource.String.alert_ok);
                dialog.SetMessage(Resource.String.log_error);
                await dialog.Show();
            }
        }

        /// <summary>
        /// Unlike the row binding, the dialog always adds two line breaks and the stack trace, even
        /// when the trace is empty.
        /// </summary>
        private void ItemClicked(Log log)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(log.TimeStamp.ToString("F"));
            builder.SetMessage(log.Message + System.Environment.NewLine + System.Environment.NewLine + log.Stacktrace);
            builder.SetPositiveButton(Resource.String.alert_ok, (sender, args) => { });
            builder.Show();
        }

        /// <summary>
        /// The level item's title names the level now shown; OnMenuItemClick calls
        /// InvalidateOptionsMenu so this method runs again after a change. Stored values other than
        /// Information or AdditionalInfo show the Error title.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.LoadingMenu, menu);
            inflater.Inflate(Resource.Menu.logMenu, menu);
            LogLevel level = (LogLevel)PreferenceUtils.GetInt(Activity, "LogLevelDisplay", (int)LogLevel.Error);
            string title = GetString(Resource.String.menu_log_error);
            if (level == LogLevel.Information)
                title = GetString(Resource.String.menu_log_information);
            else if (level == LogLevel.AdditionalInfo)
                title = GetString(Resource.String.menu_log_additional_info);

            menu.FindItem(Resource.Id.action_level).SetTitle(title);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The text file must exist before SendEmail builds its URI, because the share
                // points at that file.
                case Resource.Id.action_emailAppShell:
                    SaveTextLogs();
                    SendEmail();
                    return true;
                // The database is copied first so that SendDatabase shares the fresh copy.
                case Resource.Id.action_emailMelveDex:
                    CopyDatabase();
                    SendDatabase();
                    return true;
                // The popup is anchored to the activity view with the action_level id. This case
                // breaks instead of returning, so the base handler still runs.
                case Resource.Id.action_level:
                    PopupMenu menuPopup = new PopupMenu(Activity, Activity.FindViewById(Resource.Id.action_level), (int)GravityFlags.Right);
                    menuPopup.SetOnMenuItemClickListener(this);
                    menuPopup.Menu.Add(Resource.String.menu_log_information);
                    menuPopup.Menu.Add(Resource.String.menu_log_additional_info);
                    menuPopup.Menu.Add(Resource.String.menu_log_error);
                    menuPopup.Show();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The level is found by comparing the item's text with the same localized strings added to
        /// the popup; any title that does not match either string means Error.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
            string title = item.ToString();
            LogLevel level = LogLevel.Error;
            if (title == GetString(Resource.String.menu_log_information))
                level = LogLevel.Information;
            else if (title == GetString(Resource.String.menu_log_additional_info))
                level = LogLevel.AdditionalInfo;

            PreferenceUtils.SetInt(Activity, "LogLevelDisplay", (int)level);
            Activity.InvalidateOptionsMenu();
            LoadLogs();
            return true;
        }

        /// <summary>
        /// The file name depends on logType. Deleting an existing file first means the append-mode
        /// writer starts from empty. Each entry is written as the timestamp, the message, a blank
        /// line, the optional trace, and then a dashed separator. Only the logs last loaded,
        /// already filtered by the current level, are written.
        /// </summary>
        private void SaveTextLogs()
        {
            var docsFolder = Activity.GetExternalFilesDir(null);
            string filename = "";
            if (logType == LogType.AppShell)
                filename = System.IO.Path.Combine(docsFolder.Path, "appshell_logs.txt");
            else if (logType == LogType.MelveDex)
                filename = System.IO.Path.Combine(docsFolder.Path, "melvedex_logs.txt");

            if (System.IO.File.Exists(filename))
                System.IO.File.Delete(filename);

            using (var streamWriter = new StreamWriter(filename, true))
            {
                var builder = new StringBuilder();
                foreach (var log in logs)
                {
                    builder.Append(log.TimeStamp.ToString("F") + System.Environment.NewLine + log.Message + System.Environment.NewLine + System.Environment.NewLine);
                    if (!string.IsNullOrEmpty(log.Stacktrace))
                        builder.Append(log.Stacktrace + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine);

                    builder.Append("------------------------------------------------------" + System.Environment.NewLine + System.Environment.NewLine + System.Environment.NewLine);
                }
                streamWriter.Write(builder.ToString());
            }
        }

        /// <summary>
        /// Shares the copy written by CopyDatabase. SetFlags with GrantReadUriPermission lets the
        /// chosen app read the content URI.
        /// </summary>
        private void SendDatabase()
        {
            var docsFolder = Activity.GetExternalFilesDir(null);
            string filename = System.IO.Path.Combine(docsFolder.Path, "MelriVikMobilePos.db3");
            var email = new Intent(Intent.ActionSend);
            var file = new Java.IO.File(filename);
            var uri = FileProvider.GetUriForFile(Activity, "com.melrivik.appshell", file);

            email.PutExtra(Intent.ExtraSubject, "Logger");
            email.PutExtra(Intent.ExtraStream, uri);
            // The "message/rfc822" MIME type steers the chooser toward email apps.
            email.SetType("message/rfc822");
            var chooser = Intent.CreateChooser(email, "Send mail...");
            chooser.SetFlags(ActivityFlags.GrantReadUriPermission);
            Activity.StartActivity(chooser);
        }

        private void SendEmail()
        {
            var docsFolder = Activity.GetExternalFilesDir(null);
            string filename = "";
            if (logType == LogType.AppShell)
                filename = System.IO.Path.Combine(docsFolder.Path, "appshell_logs.txt");
            else if (logType == LogType.MelveDex)
                filename = System.IO.Path.Combine(docsFolder.Path, "melvedex_logs.txt");

            var email = new Intent(Intent.ActionSend);
            var file = new Java.IO.File(filename);
            // Clears the owner-only restriction on the file's read permission; the chosen app
            // actually reads through the URI permission granted on the chooser.
            file.SetReadable(true, false);
            var uri = FileProvider.GetUriForFile(Activity, "com.melrivik.appshell", file);


            email.PutExtra(Intent.ExtraSubject, "Logger");
            email.PutExtra(Intent.ExtraStream, uri);
            email.SetType("message/rfc822");
            var chooser = Intent.CreateChooser(email, "Send mail...");
            chooser.SetFlags(ActivityFlags.GrantReadUriPermission);
            Activity.StartActivity(chooser);
        }

        /// <summary>
        /// Works only when the external folder is writable. Any earlier copy is deleted first, so
        /// if the live database file is missing, the share afterwards points at a file that no
        /// longer exists.
        /// </summary>
        private void CopyDatabase()
        {
            var docsFolder = Activity.GetExternalFilesDir(null);

            if (docsFolder.CanWrite())
            {
                string dbName = "MelriVikMobilePos.db3";
                Java.IO.File currentDB = new Java.IO.File(SqliteHelper.DatabaseFilePath);
                Java.IO.File backupDB = new Java.IO.File(docsFolder, dbName);

                if (backupDB.Exists())
                    backupDB.Delete();

                if (currentDB.Exists())
                {
                    FileChannel src = new FileInputStream(currentDB).Channel;
                    FileChannel dst = new FileOutputStream(backupDB).Channel;
                    // Copies from position 0 for the full source size in a single call before both
                    // channels are closed.
                    dst.TransferFrom(src, 0, src.Size());
                    src.Close();
                    dst.Close();
                }
            }
        }

        /// <summary>
        /// Returns true only when the external storage state string equals "mounted".
        /// </summary>
        public bool IsExternalStorageWritable()
        {
            string state = Android.OS.Environment.ExternalStorageState;
            if ("mounted".Equals(state))
            {
                return true;
            }
            return false;
        }
    }
}
