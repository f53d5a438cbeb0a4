/*
 * Shows and edits the app's general settings, and saves each change straight to preferences
 * through PreferenceUtils. OnCreateView binds the widgets, fills the log-level spinner and the
 * landscape checkbox, and registers the fragment as the listener for clicks, checks and spinner
 * selection. OnResume then loads the URL, credential and URL-part fields and checks the stored
 * radio buttons, which fires the radio group handler that sets field visibility. Only after that
 * does it attach text watchers, and OnPause detaches them. Edits are saved as the user types, with
 * the focused field deciding which key is written, and the composed URL preview is refreshed after
 * every relevant change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SytaNia.Activities.Base;
using SytaNia.Utils;
using static Android.Text.TextUtils;
using Android.Text;
using Java.Lang;
using Google.Android.Material.TextField;
using AndroidX.AppCompat.Content.Res;
using Android.Graphics.Drawables;
using static Android.App.AlertDialog;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Infrastructure.Data.SQLite.DB;

namespace SytaNia.Activities.Settings
{
    /// <summary>
    /// The fragment is the one listener for all its widgets: text watcher for the edit fields,
    /// click listener for both buttons, checked listener for the checkbox and both radio groups,
    /// and item listener for the spinner. Each callback tells its sources apart by view id or by
    /// focus.
    /// </summary>
    public class GeneralSettingsFragment : AndroidX.Fragment.App.Fragment, Android.Text.ITextWatcher, View.IOnClickListener, CompoundButton.IOnCheckedChangeListener, AdapterView.IOnItemSelectedListener, RadioGroup.IOnCheckedChangeListener
    {
        private bool loadConfigOnStartUp;

        /// <summary>
        /// Parts of the simplified URL. They are shown, together with their TextInputLayout
        /// wrappers that carry validation errors, only while the simplified mode is checked.
        /// </summary>
        private EditText urlComputerName;
        private EditText urlPort;
        private EditText urlWebService;
        private EditText urlPage;
        private EditText urlCompany;
        private EditText urlTenant;
        private TextInputLayout urlCompanyText;
        private TextInputLayout urlComputerNameText;      
        private TextInputLayout urlPortText;      
        private TextInputLayout urlWebServiceText;
        private TextInputLayout urlPageText;        
        private TextInputLayout urlTenantText;
        private View simplifiedUrlLayout;
        private ImageButton simplifiedUrlCopyButton;
        private TextView simplifiedUrlText;
        /// <summary>
        /// Single full URL field, visible only in normal mode.
        /// </summary>
        private EditText url;
        private EditText username;
        private EditText password;
        private Button btnRunPOS;
        private TextView version;
        private RadioGroup urlRadioGroup;
        private RadioGroup httpRadioGroup;
        private RadioButton NormalUrlRadioButton;
        private RadioButton SimplifiedUrlRadioButton;
        private RadioButton HttpRadioButton;
        private RadioButton HttpsRadioButton;
        /// <summary>
        /// Display strings backing the spinner adapter. A spinner position indexes this list
        /// directly, so it must remain the list handed to the adapter.
        /// </summary>
        private List<string> logStrings;
        private Spinner logSpinner;
        private CheckBox landscapeMode;

        public static GeneralSettingsFragment NewInstance()
        {
            return new GeneralSettingsFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated without a parent; the framework attaches the returned view to the
            // container.
            var view = inflater.Inflate(Resource.Layout.fragment_settings_general, null, false);

            urlRadioGroup = view.FindViewById<RadioGroup>(Resource.Id.radioUrlType);
            httpRadioGroup = view.FindViewById<RadioGroup>(Resource.Id.radioUrlHttpType);

            url = view.FindViewById<EditText>(Resource.Id.input_pos_url);
            username = view.FindViewById<EditText>(Resource.Id.input_settings_username);
            password = view.FindViewById<EditText>(Resource.Id.input_settings_password);
            version = view.FindViewById<TextView>(Resource.Id.text_settings_version);
            btnRunPOS = view.FindViewById<Button>(Resource.Id.btnRunPOS);

            simplifiedUrlLayout = view.FindViewById<View>(Resource.Id.simplifiedUrlLayout);
            simplifiedUrlCopyButton = view.FindViewById<ImageButton>(Resource.Id.simplifiedUrlCopyButton);
            simplifiedUrlText = view.FindViewById<TextView>(Resource.Id.simplifiedUrlText);

            simplifiedUrlCopyButton.SetOnClickListener(this);

            urlComputerName = view.FindViewById<EditText>(Resource.Id.input_computer_name);
            urlPort = view.FindViewById<EditText>(Resource.Id.input_port);
            urlWebService = view.FindViewById<EditText>(Resource.Id.input_web_service);
            urlPage = view.FindViewById<EditText>(Resource.Id.input_page);
            urlCompany = view.FindViewById<EditText>(Resource.Id.input_company);
            urlTenant = view.FindViewById<EditText>(Resource.Id.input_tenant);

            urlComputerNameText = view.FindViewById<TextInputLayout>(Resource.Id.input_computer_name_text);
            urlPortText = view.FindViewById<TextInputLayout>(Resource.Id.input_port_text);
            urlWebServiceText = view.FindViewById<TextInputLayout>(Resource.Id.input_web_service_text);
            urlPageText = view.FindViewById<TextInputLayout>(Resource.Id.input_page_text);
            urlCompanyText = view.FindViewById<TextInputLayout>(Resource.Id.input_company_text);
            urlTenantText = view.FindViewById<TextInputLayout>(Resource.Id.input_tenant_text);

            NormalUrlRadioButton = view.FindViewById<RadioButton>(Resource.Id.radioButtonNormalUrl);
            SimplifiedUrlRadioButton = view.FindViewById<RadioButton>(Resource.Id.radioButtonSimplifiedUrl);

            HttpRadioButton = view.FindViewById<RadioButton>(Resource.Id.radioButtonHttp);
            HttpsRadioButton = view.FindViewById<RadioButton>(Resource.Id.radioButtonHttps);

            Drawable drawableWorld = AppCompatResources.GetDrawable(this.Activity, Resource.Drawable.ic_world_small);
            Drawable drawableUsername = AppCompatResources.GetDrawable(Activity, Resource.Drawable.ic_username_small);
            Drawable drawablePassword = AppCompatResources.GetDrawable(Activity, Resource.Drawable.ic_lock_small);

            // Icons are set on the start side, so they move to the right in right-to-left layouts.
            url.SetCompoundDrawablesRelativeWithIntrinsicBounds(drawableWorld, null, null, null);
            username.SetCompoundDrawablesRelativeWithIntrinsicBounds(drawableUsername, null, null, null);
            password.SetCompoundDrawablesRelativeWithIntrinsicBounds(drawablePassword, null, null, null);

            btnRunPOS.SetOnClickListener(this);

            logSpinner = view.FindViewById<Spinner>(Resource.Id.SpinnerLogLevel);
            logStrings = LogService.GetLogLevelStrings(Activity);

            var adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, logStrings);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            logSpinner.Adapter = adapter;

            // The level is stored as the enum's int under LogLevelLog and defaults to Debug. It is
            // turned back into its display string and then into a list index; passing false
            // selects without animation.
            LogLevel logLevel = (LogLevel)PreferenceUtils.GetInt(Activity, "LogLevelLog", (int)LogLevel.Debug);
            logSpinner.SetSelection(logStrings.IndexOf(LogService.GetLogLevelString(Activity, logLevel)), false);

            // Landscape orientation
            landscapeMode = view.FindViewById<CheckBox>(Resource.Id.chckLandscapeOrientation);
            // Checked is assigned before the listener is attached, so loading the stored value
            // neither writes it back nor re-applies the orientation.
            landscapeMode.Checked = PreferenceUtils.GetBool(Activity, "LandscapeModeOn", false);

            landscapeMode.SetOnCheckedChangeListener(this);

            // Attached only after the initial selection has been made.
            logSpinner.OnItemSelectedListener = this;

            // These listeners must be in place before OnResume checks the stored buttons, because
            // that check is what drives the initial field visibility.
            urlRadioGroup.SetOnCheckedChangeListener(this);
            httpRadioGroup.SetOnCheckedChangeListener(this);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            var info = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);

            // Version name and version code, shown on two lines.
            version.Text = string.Format(GetString(Resource.String.app_settings_version), info.VersionName)
                + System.Environment.NewLine
                + string.Format(GetString(Resource.String.app_settings_version_code), info.VersionCode);

            #region Set VIEWS text from preferences

            // Fields are refilled from preferences on every resume, using built-in defaults when a
            // key is unset. No text watchers are attached yet, so these assignments do not trigger
            // saves.
            url.Text = PreferenceUtils.GetString(Context, "NavPOSUrl", "https://posserver.example/pos/tablet.aspx");
            username.Text = PreferenceUtils.GetString(Context, "User", "posuser1");
            password.Text = PreferenceUtils.GetString(Context, "Password", "YOUR_PASSWORD");

            urlComputerName.Text = PreferenceUtils.GetString(Context, "ComputerName", "posserver.example");
            urlPort.Text = PreferenceUtils.GetString(Context, "Port", "8080");
            urlWebService.Text = PreferenceUtils.GetString(Context, "WebService", "Bc130");
            urlPage.Text = PreferenceUtils.GetString(Context, "Page", "99008880");
            urlCompany.Text = PreferenceUtils.GetString(Context, "Company", "");
            urlTenant.Text = PreferenceUtils.GetString(Context, "Tenanat", "");

            #endregion

            #region Set button checks

            // Checking a button fires OnCheckedChanged on its group, which stores the flag again
            // and shows or hides the URL fields to match.
            if (PreferenceUtils.GetBool(Context, "SimplifiedUrlBool", false))
                SimplifiedUrlRadioButton.Checked = true;
            else
                NormalUrlRadioButton.Checked = true;

            if (PreferenceUtils.GetBool(Context, "UsesSSL", false))
                HttpsRadioButton.Checked = true;
            else
                HttpRadioButton.Checked = true;

            #endregion

            simplifiedUrlText.Text = PreferenceUtils.GetUrl(Context);

            // Watchers are added here and removed in OnPause. Without the removal, each resume
            // would add another copy and every edit would be handled several times.
            url.AddTextChangedListener(this);
            username.AddTextChangedListener(this);
            password.AddTextChangedListener(this);

            urlComputerName.AddTextChangedListener(this);
            urlPort.AddTextChangedListener(this);
            urlWebService.AddTextChangedListener(this);
            urlPage.AddTextChangedListener(this);
            urlCompany.AddTextChangedListener(this);
            urlTenant.AddTextChangedListener(this);
        }

        public override void OnPause()
        {
            url.RemoveTextChangedListener(this);
            username.RemoveTextChangedListener(this);
            password.RemoveTextChangedListener(this);

            urlComputerName.RemoveTextChangedListener(this);
            urlPort.RemoveTextChangedListener(this);
            urlWebService.RemoveTextChangedListener(this);
            urlPage.RemoveTextChangedListener(this);
            urlCompany.RemoveTextChangedListener(this);
            urlTenant.RemoveTextChangedListener(this);

            base.OnPause();
        }

        /// <summary>
        /// The changed text in s is not used. Whichever field has focus is taken as the edited one,
        /// so text changed in an unfocused field is not saved here. All values are stored trimmed.
        /// </summary>
        public void AfterTextChanged(IEditable s)
        {
            var currentFocus = Activity.CurrentFocus as EditText;
    
            if (currentFocus != null)
            {
                if (currentFocus == url)
                    PreferenceUtils.SetString(Activity, "NavPOSUrl", url.Text.Trim());
                if (currentFocus == username)
                    PreferenceUtils.SetString(Activity, "User", username.Text.Trim());
                if (currentFocus == password)
                    PreferenceUtils.SetString(Activity, "Password", password.Text.Trim());

                if (currentFocus == urlComputerName)
                {
                    // Emptiness is checked on the untrimmed text. For example, a field holding
                    // only spaces shows no error but is saved as an empty string.
                    if (urlComputerName.Text == string.Empty)
                    {
                        urlComputerNameText.Error = GetString(Resource.String.url_error_computername);
                        urlComputerNameText.ErrorEnabled = true;
                    }
                    else
                    {
                        urlComputerNameText.Error = string.Empty;
                        urlComputerNameText.ErrorEnabled = false;
                    }
                        PreferenceUtils.SetString(Activity, "ComputerName", urlComputerName.Text.Trim());
                }
                    
                if (currentFocus == urlPort)
                    PreferenceUtils.SetString(Activity, "Port", urlPort.Text.Trim());

                // Same required-field handling as the computer name, with its own error text.
                if (currentFocus == urlWebService)
                {
                    if (urlWebService.Text == string.Empty)
                    {
                        urlWebServiceText.Error = GetString(Resource.String.url_error_webservice);
                        urlWebServiceText.ErrorEnabled = true;
                    }
                    else
                    {
                        urlWebServiceText.Error = string.Empty;
                        urlWebServiceText.ErrorEnabled = false;
                    }
                    PreferenceUtils.SetString(Context, "WebService", urlWebService.Text.Trim());
                }
                    
                if (currentFocus == urlCompany)
                    PreferenceUtils.SetString(Context, "Company", urlCompany.Text.Trim());
                if (currentFocus == urlPage)
                    PreferenceUtils.SetString(Context, "Page", urlPage.Text.Trim());
                if (currentFocus == urlTenant)
                    PreferenceUtils.SetString(Context, "Tenanat", urlTenant.Text.Trim());

                // Recomputed after any focused edit so that the preview follows the stored parts.
                simplifiedUrlText.Text = PreferenceUtils.GetUrl(Context);
            }
        }
        

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after) { }

        public void OnTextChanged(ICharSequence s, int start, int before, int count) { }

        /// <summary>
        /// Writes the three main fields as typed, without trimming, then closes the host activity.
        /// </summary>
        public void GoBack()
        {
            PreferenceUtils.SetString(Activity, "User", username.Text);
            PreferenceUtils.SetString(Activity, "NavPOSUrl", url.Text);
            PreferenceUtils.SetString(Activity, "Password", password.Text);

            Activity.Finish();
        }

        public void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.btnRunPOS:
                    {
                        // Gets the launch intent of another installed app, adds ClearTop, starts
                        // it and then closes this activity.
                        Intent intent = Activity.PackageManager.GetLaunchIntentForPackage("com.melrivik.AppShell");
                        intent.SetPackage("AppShell.Activities.WebViewActivity");
                        intent.AddFlags(ActivityFlags.ClearTop);
                        Activity.StartActivity(intent);

                        Activity.Finish();

                        break;
                    }
                case Resource.Id.simplifiedUrlCopyButton:
                    {
                        // Copies the preview text to the clipboard as plain text with a fixed
                        // label and confirms with a long toast.
                        Android.Content.ClipboardManager clipboard = (Android.Content.ClipboardManager)Activity.GetSystemService("clipboard");
                        ClipData clip = ClipData.NewPlainText("testing", simplifiedUrlText.Text);
                        clipboard.PrimaryClip = clip;
                        Android.Widget.Toast.MakeText(Activity, Resource.String.copied_to_clipboard, ToastLength.Long).Show();
                        break;
                    }
            }
        }


        /// <summary>
        /// Runs for either radio group, and also whenever OnResume checks a stored button. It
        /// ignores which group and id changed and re-reads all four buttons, so each call rewrites
        /// both SimplifiedUrlBool and UsesSSL from the current checks. Normal mode hides the six
        /// URL parts, their layouts, the HTTP choice and the preview and shows the single URL
        /// field; simplified mode does the reverse.
        /// </summary>
        public void OnCheckedChanged(RadioGroup group, int checkedId)
        {
            if (NormalUrlRadioButton.Checked)
            {
                PreferenceUtils.SetBool(Context, "SimplifiedUrlBool", false);

                urlComputerName.Visibility = ViewStates.Gone;
                urlPort.Visibility = ViewStates.Gone;
                urlWebService.Visibility = ViewStates.Gone;
                urlPage.Visibility = ViewStates.Gone;
                urlCompany.Visibility = ViewStates.Gone;
                urlTenant.Visibility = ViewStates.Gone;

                urlComputerNameText.Visibility = ViewStates.Gone;
                urlPortText.Visibility = ViewStates.Gone;
                urlCompanyText.Visibility = ViewStates.Gone;
                urlWebServiceText.Visibility = ViewStates.Gone;
                urlPageText.Visibility = ViewStates.Gone;
                urlTenantText.Visibility = ViewStates.Gone;

                httpRadioGroup.Visibility = ViewStates.Gone;
                simplifiedUrlLayout.Visibility = ViewStates.Gone;

                url.Visibility = ViewStates.Visible;
            }

            if (SimplifiedUrlRadioButton.Checked)
            {
                PreferenceUtils.SetBool(Context, "SimplifiedUrlBool", true);

                urlComputerName.Visibility = ViewStates.Visible;
                urlPort.Visibility = ViewStates.Visible;
                urlWebService.Visibility = ViewStates.Visible;
                urlPage.Visibility = ViewStates.Visible;
                urlCompany.Visibility = ViewStates.Visible;
                urlTenant.Visibility = ViewStates.Visible;

                urlComputerNameText.Visibility = ViewStates.Visible;
                urlPortText.Visibility = ViewStates.Visible;
                urlCompanyText.Visibility = ViewStates.Visible;
                urlWebServiceText.Visibility = ViewStates.Visible;
                urlPageText.Visibility = ViewStates.Visible;
                urlTenantText.Visibility = ViewStates.Visible;

                httpRadioGroup.Visibility = ViewStates.Visible;
                simplifiedUrlLayout.Visibility = ViewStates.Visible;
                
                url.Visibility = ViewStates.Gone;
            }

            if (HttpRadioButton.Checked)
            {
                PreferenceUtils.SetBool(Context, "UsesSSL", false);
            }
            
            if (HttpsRadioButton.Checked)
            {
                PreferenceUtils.SetBool(Context, "UsesSSL", true);
            }

            // Refreshed last so that the preview is computed from the flags just stored.
            simplifiedUrlText.Text = PreferenceUtils.GetUrl(Context);
        }

        /// <summary>
        /// Only the landscape checkbox is handled. The choice is stored first, then the host
        /// re-applies the orientation; that step is skipped when the host is not a BaseActivity.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            switch (buttonView.Id)
            {
                case Resource.Id.chckLandscapeOrientation:
                {
                    PreferenceUtils.SetBool(Activity, "LandscapeModeOn", isChecked);
                    (Activity as BaseActivity)?.CheckPhoneOrientation();
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the chosen display string back to its LogLevel and stores its int value under the
        /// same key that OnCreateView reads.
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            switch (parent.Id)
            {
                case Resource.Id.SpinnerLogLevel:
                {
                    var logLevel = LogService.GetLogLevelType(Activity, logStrings[position]);
                    PreferenceUtils.SetInt(Activity, "LogLevelLog", (int)logLevel);
                    break;
                }
            }
        }

        /// <summary>
        /// Nothing is stored here, so the saved level stays as it was.
        /// </summary>
        public void OnNothingSelected(AdapterView parent)
        {

        }

        private class ApplicationDecimalFormat
        {
            public string Name { get; set; }
        }
    }
}
