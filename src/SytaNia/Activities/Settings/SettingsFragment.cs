/*
 * Hosts the settings screen as two swipeable tabs and moves a settings snapshot between the app
 * and an XML file. Import starts from the options menu. Camera and storage permissions are checked
 * first, and if they have to be requested, the action resumes in OnRequestPermissionsResult
 * according to the request code. LoadConfig then parses every XML file in a fixed external-storage
 * folder, or lets the user pick a file, whose result returns through OnActivityResult. Both paths
 * copy the parsed values with SelectFromConfig and pass them to ProcessConfig, which asks for
 * confirmation, writes preferences and payment provider settings, and restarts the settings
 * activity. Export reads those same preferences and provider settings back into a SettingsConfig,
 * serializes it and offers it through a share chooser.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using AndroidX.Core.Content;
using Google.Android.Material.Tabs;
using Infrastructure.Devices.Printer.Base;
using SytaNia.Activities.ErrorLog;
using SytaNia.Dialogs;
using SytaNia.Utils;
using LSPay.Domain.ExternalAccessoryManagement;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.DataModel.Base.Setup;
using AndroidX.Core.App;
using Android.App;
using Xamarin.Essentials;
using Fragment = AndroidX.Fragment.App.Fragment;
using LSPay.Factory.Droid;
using Environment = System.Environment;
using Java.IO;
using Java.Lang;
using Android.Graphics;
using Thread = System.Threading.Thread;

namespace SytaNia.Activities.Settings
{
    /// <summary>
    /// Fragment that owns the settings tabs and the import/export options menu; many members
    /// dereference Activity, so it has to be attached to a host activity when they run.
    /// </summary>
    public class SettingsFragment : Fragment
    {
        private ViewPager viewpager;
        private TabLayout tabLayout;
        /// <summary>
        /// Created in OnCreateView; GoBack depends on it having been created there.
        /// </summary>
        private SettingsPagerAdapter adapter;
        /// <summary>
        /// Request code for the document picker started in LoadConfig. It also matches the default
        /// argument of CheckPermissions, so the import path uses the value 0 for both.
        /// </summary>
        public const int PickFileResultCode = 0;
        /// <summary>
        /// Request code passed by the export menu item; after permissions are granted,
        /// OnRequestPermissionsResult uses it to choose between ExportConfig and LoadConfig.
        /// </summary>
        public const int ExportPermissionRequestCode = 1;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.SettingsFragmentLayout, null);
            // Without this, OnCreateOptionsMenu is not called for this fragment, and the error
            // log, import and export items would not appear.
            HasOptionsMenu = true;

            viewpager = v.FindViewById<ViewPager>(Resource.Id.viewpagerSettingsContainer);
            // ChildFragmentManager ties the tab fragments to this fragment rather than to the host
            // activity.
            adapter = new SettingsPagerAdapter(Activity, ChildFragmentManager);
            viewpager.Adapter = adapter;
            tabLayout = v.FindViewById<TabLayout>(Resource.Id.tabsSettings);
            tabLayout.SetBackgroundResource(Resource.Drawable.rounded_corner_tabs);
            // The first colour applies to unselected tabs and the second to the selected tab.
            tabLayout.SetTabTextColors(new Color(ContextCompat.GetColor(Activity, Resource.Color.customTabs)), new Color(ContextCompat.GetColor(Activity, Resource.Color.accent)));
            tabLayout.TabMode = TabLayout.ModeScrollable;
            tabLayout.TabGravity = TabLayout.GravityCenter;
            
            return v;
        }

        public override void OnPause()
        {
            base.OnPause();
        }

        /// <summary>
        /// Back handling gives the general tab the first chance once it has been created; otherwise
        /// the host activity is closed.
        /// </summary>
        public void GoBack()
        {
            if (adapter.GeneralSettingsFragment != null)
            {
                adapter.GeneralSettingsFragment.GoBack();
            }
            else
            {
                Activity.Finish();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_settings_app, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_error_log:
                    Intent i = new Intent();
                    i.SetClass(Activity, typeof(ErrorLogActivity));
                    StartActivity(i);
                    break;

                case Resource.Id.menu_export_config:
                    // If a permission is missing, the request is sent and export runs later from
                    // OnRequestPermissionsResult under this same code.
                    if (CheckPermissions(ExportPermissionRequestCode))
                    {
                        ExportConfig();
                    }
                    break;

                case Resource.Id.menu_import_config:
                    // Uses the default code 0, so after a grant OnRequestPermissionsResult falls
                    // through to LoadConfig.
                    if (CheckPermissions())
                    {
                        LoadConfig();
                    }
                    break;
            }
            // Reached for every item, including the handled ones, so the base implementation
            // decides the return value.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Looks for configuration XML in a fixed folder and, if nothing parses, offers a file
        /// picker when allowSelection is true. Every .xml file that deserializes overwrites the
        /// accumulated config through SelectFromConfig, so with several valid files the one
        /// Directory.GetFiles lists last wins. A file that fails to parse is logged and reported in
        /// a dialog, and the loop moves on to the next file.
        /// </summary>
        public async void LoadConfig(bool allowSelection = true)
        {
            // Starts from SettingsConfig defaults; only a successfully parsed file replaces them.
            SettingsConfig config = new SettingsConfig();
            var configFound = false;
            // The folder sits under the shared external storage root, not in the app's own files
            // directory.
            var configPath = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "LSRetail");
            if (Directory.Exists(configPath))
            {
                foreach (var file in Directory.GetFiles(configPath))
                {
                    // The suffix test is case-sensitive, so a file ending in .XML is skipped.
                    if (file.EndsWith(".xml"))
                    {
                        using (var reader = new StreamReader(file))
                        {
                            try
                            {
                                var serializer = new XmlSerializer(typeof(SettingsConfig));
                                var configLoaded = (SettingsConfig)serializer.Deserialize(reader);
                                SelectFromConfig(config, configLoaded);
                                configFound = true;
                            }
                            catch (System.Exception ex)
                            {
                                LogService.Log(LogLevel.Error, ex.ToString());

                                var dialog = new AsyncDialog(Activity);
                                dialog.SetMessage(Resource.String.CouldNotOpenConfig);
                                await dialog.Show();
                            }
                        }
                    }
                }
            }

            // A single confirmation covers everything merged above.
            if (configFound)
            {
                ProcessConfig(config);
            }
            else if (allowSelection)
            {
                var dialog = new AsyncDialog(Activity);
                // The message is formatted with the folder that was searched, so the user sees
                // where the file was expected.
                dialog.SetMessage(string.Format(GetString(Resource.String.LoadConfigFromFileNotFound), configPath));
                dialog.SetPositiveButton(Resource.String.Yes);
                dialog.SetNeutralButton(Resource.String.Choose);
                var result = await dialog.Show();
                // Only the Choose button opens the picker; Yes just closes the dialog. The chosen
                // document is handled in OnActivityResult under PickFileResultCode.
                if (result == AsyncDialog.PosDialogResult.Neutral)
                {
                    var intent = new Intent(Intent.ActionOpenDocument);
                    intent.AddCategory(Intent.CategoryOpenable);
                    // Restricts the picker to documents reported as text/xml.
                    intent.SetType("text/xml");
                    StartActivityForResult(intent, PickFileResultCode);
                }
            }
        }

        /// <summary>
        /// Shows a summary of the URL, payment device and printer read from the config, and applies
        /// everything only if the user answers Yes. Because it is async void, callers continue as
        /// soon as the dialog is shown and cannot observe the outcome.
        /// </summary>
        private async void ProcessConfig(SettingsConfig config)
        {
            //show user what was read from config
            var message = GetString(Resource.String.ReadFromFileConfig) + Environment.NewLine + Environment.NewLine;
            // Only a non-empty URL is listed; the user name and password are never shown in the
            // summary.
            if (!string.IsNullOrEmpty(config.Url))
            {
                message += GetString(Resource.String.ConfigNavUrl) + ": " + config.Url + Environment.NewLine;
            }
            // Both -1 and None mean no payment device, so neither adds a line. For example,
            // EftSelectedDevice = -1 produces no EFT entry.
            if (config.EftSelectedDevice != -1 && config.EftSelectedDevice != (int)ExternalAccessoryType.None)
            {
                message += GetString(Resource.String.ConfigEftDevice) + ": " + ((ExternalAccessoryType)config.EftSelectedDevice).ToString() + Environment.NewLine;
            }
            // The printer line is left out only for PrinterTypes.None.
            if (config.PrinterSelectedDevice != (int)PrinterTypes.None)
            {
                message += GetString(Resource.String.ConfigPrinter) + ": " + ((PrinterTypes)config.PrinterSelectedDevice).ToString() + Environment.NewLine;
            }

            var sureDialog = new AsyncDialog(Activity);
            sureDialog.SetTitle(Resource.String.SettingsConfigUpdate);
            sureDialog.SetMessage(message);
            sureDialog.SetPositiveButton(Resource.String.Yes);
            sureDialog.SetNegativeButton(Resource.String.No);
            var sureResult = await sureDialog.Show();
            if (sureResult == AsyncDialog.PosDialogResult.Positive)
            {
                //url
                if (!string.IsNullOrEmpty(config.Url))
                {
                    // Both URL preferences are written only when the file carries a URL; an empty
                    // URL leaves the current setting untouched.
                    PreferenceUtils.SetBool(Context, "SimplifiedUrlBool", false);
                    PreferenceUtils.SetString(Activity, "NavPOSUrl", config.Url.Trim());
                }

                //user
                if (!string.IsNullOrEmpty(config.UserName))
                {
                    // Empty user name or password values in the file never clear stored
                    // credentials; only non-empty values replace them, trimmed.
                    PreferenceUtils.SetString(Activity, "User", config.UserName.Trim());
                }

                //password
                if (!string.IsNullOrEmpty(config.Password))
                {
                    PreferenceUtils.SetString(Activity, "Password", config.Password.Trim());
                }

                //eft
                var paymentService = PaymentService.GetPaymentService();
                // Unlike the other EFT fields, the provider is set unconditionally, so whatever
                // EftSelectedDevice holds replaces the current provider. It is set before the
                // individual settings below are passed through the same service.
                paymentService.SetPaymentServiceProvider((ExternalAccessoryType)config.EftSelectedDevice);

                if (!string.IsNullOrEmpty(config.EftIpAddress))
                {
                    // Each setting goes through SetFromConfig, which reports a failure in its own
                    // dialog. Because that method is async void, its try block runs synchronously
                    // and the next setting is applied without waiting for any dialog.
                    SetFromConfig(paymentService, SettingType.Address, config.EftIpAddress);
                }
                if (!string.IsNullOrEmpty(config.EftMainPort))
                {
                    SetFromConfig(paymentService, SettingType.DefaultPort, config.EftMainPort);
                }
                if (!string.IsNullOrEmpty(config.EftSecondaryPort))
                {
                    SetFromConfig(paymentService, SettingType.SecondaryPort, config.EftSecondaryPort);
                }
                if (!string.IsNullOrEmpty(config.EftTimeout))
                {
                    SetFromConfig(paymentService, SettingType.Timeout, config.EftTimeout);
                }
                if (!string.IsNullOrEmpty(config.EftMerchantId))
                {
                    SetFromConfig(paymentService, SettingType.MerchantId, config.EftMerchantId);
                }
                if (!string.IsNullOrEmpty(config.EftTerminalId))
                {
                    SetFromConfig(paymentService, SettingType.TerminalId, config.EftTerminalId);
                }
                if (!string.IsNullOrEmpty(config.EftReceiptLineWidth))
                {
                    SetFromConfig(paymentService, SettingType.ReceiptLineWidth, config.EftReceiptLineWidth);
                }
                if (!string.IsNullOrEmpty(config.EftUserFieldOnReceipt))
                {
                    SetFromConfig(paymentService, SettingType.UserFieldOnReceipt, config.EftUserFieldOnReceipt);
                }
                if (!string.IsNullOrEmpty(config.EftSoftwareVersion))
                {
                    SetFromConfig(paymentService, SettingType.SoftwareVersion, config.EftSoftwareVersion);
                }
                if (!string.IsNullOrEmpty(config.EftSoftwareName))
                {
                    SetFromConfig(paymentService, SettingType.SoftwareName, config.EftSoftwareName);
                }
                if (!string.IsNullOrEmpty(config.EftSoftwareManufacturer))
                {
                    SetFromConfig(paymentService, SettingType.SoftwareManufacturer, config.EftSoftwareManufacturer);
                }
                if (!string.IsNullOrEmpty(config.EftSerialNumber))
                {
                    SetFromConfig(paymentService, SettingType.SerialNumber, config.EftSerialNumber);
                }
                if (!string.IsNullOrEmpty(config.EftPassword))
                {
                    SetFromConfig(paymentService, SettingType.Password, config.EftPassword);
                }
                if (!string.IsNullOrEmpty(config.EftHostAddress))
                {
                    SetFromConfig(paymentService, SettingType.HostAddress, config.EftHostAddress);
                }
                if (!string.IsNullOrEmpty(config.EftEnvironment))
                {
                    SetFromConfig(paymentService, SettingType.Environment, config.EftEnvironment);
                }
                if (!string.IsNullOrEmpty(config.EftApiKey))
                {
                    SetFromConfig(paymentService, SettingType.ApiKey, config.EftApiKey);
                }
                if (!string.IsNullOrEmpty(config.EftSaleId))
                {
                    SetFromConfig(paymentService, SettingType.SaleId, config.EftSaleId);
                }
                if (!string.IsNullOrEmpty(config.EftConnection))
                {
                    SetFromConfig(paymentService, SettingType.Connection, config.EftConnection);
                }
                if (!string.IsNullOrEmpty(config.EftKeyIdentifier))
                {
                    SetFromConfig(paymentService, SettingType.KeyIdentifier, config.EftKeyIdentifier);
                }
                if (!string.IsNullOrEmpty(config.EftVersion))
                {
                    SetFromConfig(paymentService, SettingType.Version, config.EftVersion);
                }

                //printer
                PreferenceUtils.SetInt(Activity, "SelectedPrinter", config.PrinterSelectedDevice);
                // Printer type, width, model and language are written even when the file lacks
                // them, so stored values are replaced by the file's values or by SettingsConfig
                // defaults. Only the network address is skipped when it is empty.
                PreferenceUtils.SetInt(Activity, "PrinterPrintWidth", config.PrinterPrintWidth);
                if (!string.IsNullOrEmpty(config.PrinterNetworkAddress))
                {
                    PreferenceUtils.SetString(Activity, "PrinterIpAddress", config.PrinterNetworkAddress);
                }
                PreferenceUtils.SetInt(Activity, "PrinterModel", config.PrinterModel);
                PreferenceUtils.SetInt(Activity, "PrinterLanguage", config.PrinterLanguage);

                //restart
                Intent i = new Intent();
                // Starts a fresh SettingsActivity and finishes this one, so the tabs are rebuilt
                // from the preferences just written.
                i.SetClass(Activity, typeof(SettingsActivity));
                StartActivity(i);
                Activity.Finish();
            }
        }

        /// <summary>
        /// Applies one provider setting. An exception is caught and turned into a dialog naming the
        /// setting type, so one rejected value does not stop the rest of ProcessConfig.
        /// </summary>
        private async void SetFromConfig(PaymentService paymentService, SettingType type, object value)
        {
            try
            {
                paymentService.SetPaymentProviderSetting(type, value);
            }
            catch (System.Exception)
            {
                var dialog = new AsyncDialog(Activity);
                dialog.SetMessage("Could not save setting: " + type.ToString());
                dialog.SetPositiveButton(Resource.String.Yes);
                await dialog.Show();
            }
        }

        /// <summary>
        /// Copies every field of newConfig into config, and a null newConfig leaves config
        /// unchanged. Because all fields are copied, including empty ones, merging two files keeps
        /// nothing from the earlier one.
        /// </summary>
        private void SelectFromConfig(SettingsConfig config, SettingsConfig newConfig)
        {
            if (newConfig != null)
            {
                config.Url = newConfig.Url;
                config.UserName = newConfig.UserName;
                config.Password = newConfig.Password;

                //eft
                config.EftSelectedDevice = newConfig.EftSelectedDevice;
                config.EftIpAddress = newConfig.EftIpAddress;
                config.EftMainPort = newConfig.EftMainPort;
                config.EftSecondaryPort = newConfig.EftSecondaryPort;
                config.EftTimeout = newConfig.EftTimeout;
                config.EftMerchantId = newConfig.EftMerchantId;
                config.EftTerminalId = newConfig.EftTerminalId;
                config.EftReceiptLineWidth = newConfig.EftReceiptLineWidth;
                config.EftUserFieldOnReceipt = newConfig.EftUserFieldOnReceipt;
                config.EftSoftwareVersion = newConfig.EftSoftwareVersion;
                config.EftSoftwareName = newConfig.EftSoftwareName;
                config.EftSoftwareManufacturer = newConfig.EftSoftwareManufacturer;
                config.EftSerialNumber = newConfig.EftSerialNumber;
                config.EftPassword = newConfig.EftPassword;
                config.EftHostAddress = newConfig.EftHostAddress;
                config.EftEnvironment = newConfig.EftEnvironment;
                config.EftApiKey = newConfig.EftApiKey;
                config.EftSaleId = newConfig.EftSaleId;
                config.EftConnection = newConfig.EftConnection;
                config.EftKeyIdentifier = newConfig.EftKeyIdentifier;
                config.EftVersion = newConfig.EftVersion;

                //printer
                config.PrinterSelectedDevice = newConfig.PrinterSelectedDevice;
                config.PrinterPrintWidth = newConfig.PrinterPrintWidth;
                config.PrinterNetworkAddress = newConfig.PrinterNetworkAddress;
                config.PrinterModel = newConfig.PrinterModel;
                config.PrinterLanguage = newConfig.PrinterLanguage;
            }
        }

        /// <summary>
        /// Receives the document chosen from LoadConfig's picker. Cancelled picks and other request
        /// codes, including 1 from the app-details screen opened in OnRequestPermissionsResult, go
        /// straight to the base call.
        /// </summary>
        public async override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == PickFileResultCode && resultCode == (int)Result.Ok)
            {
                SettingsConfig config = new SettingsConfig();
                var content = string.Empty;

                // Disposed when the enclosing if block ends, after the reader below has consumed
                // the descriptor.
                using var pfd = Activity.ContentResolver.OpenFileDescriptor(data.Data, "r");
                var fd = pfd.FileDescriptor;
                using (var fr = new FileReader(fd))
                using (var br = new BufferedReader(fr))
                {
                    string line;
                    while ((line = br.ReadLine()) != null)
                    {
                        // ReadLine strips line terminators, so the lines are joined with no
                        // separator. Whitespace between elements disappears, which XML parsing
                        // tolerates, but a text value spread across lines loses its breaks.
                        content += line;
                    }
                }
                // ProcessConfig is async void, so this catch sees only exceptions thrown before
                // its first await.
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingsConfig));
                    using (TextReader reader = new System.IO.StringReader(content))
                    {
                        var configLoaded = (SettingsConfig)serializer.Deserialize(reader);
                        SelectFromConfig(config, configLoaded);
                        ProcessConfig(config);
                    }
                }
                catch (System.Exception)
                {
                    var dialog = new AsyncDialog(Activity);
                    dialog.SetMessage(Resource.String.CouldNotOpenConfig);
                    await dialog.Show();
                }
            }

            base.OnActivityResult(requestCode, resultCode, data); //super
        }

        /// <summary>
        /// Returns true only when camera, read-storage and write-storage permissions are all
        /// granted. Otherwise it requests all three at once and returns false, and the caller's
        /// action resumes in OnRequestPermissionsResult with requestCode.
        /// </summary>
        public bool CheckPermissions(int requestCode = 0)
        {
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.Camera) != Permission.Granted
                || ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted
                || ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, requestCode);
                return false;
            }
            return true;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // The result arrays are empty when the request is interrupted; nothing is retried in
            // that case.
            if (grantResults.Length == 0)
            {
                return;
            }
            // Stops at the first denied permission and shows one dialog, and the pending import or
            // export does not run.
            for (var i = 0; i < grantResults.Length; i++)
            {
                if (grantResults[i] == Permission.Denied)
                {
                    // Returns true when the user can still be asked again, so an explanation is
                    // enough. Otherwise the system will not prompt again, and the user is pointed
                    // to the app details screen.
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, permissions[i]))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
                        alert.SetMessage(Resource.String.CameraStoragePermissionNeeded);
                        alert.SetPositiveButton(Resource.String.Yes, (sender, args) => { });
                        alert.Show();
                    }
                    else
                    {
                        var gotoSettings = new Android.App.AlertDialog.Builder(Activity);
                        gotoSettings.SetMessage(GetString(Resource.String.CameraStoragePermissionNeeded) + Environment.NewLine + GetString(Resource.String.TryGivingPermissionFromSettingsDetails));
                        gotoSettings.SetPositiveButton(Resource.String.Yes, (sender, args) =>
                        {
                            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                            var uri = Android.Net.Uri.FromParts("package", AppInfo.PackageName, null);
                            intent.SetData(uri);
                            // Uses request code 1, which OnActivityResult ignores because it acts
                            // only on PickFileResultCode.
                            StartActivityForResult(intent, 1);
                        });
                        gotoSettings.Show();
                    }
                    return;
                }
            }
            // Rechecks instead of relying on grantResults; if something is still missing, a new
            // request goes out and this method runs again. Any code other than
            // ExportPermissionRequestCode, such as the import path's default 0, leads to
            // LoadConfig.
            if (CheckPermissions(requestCode))
            {
                if (requestCode == ExportPermissionRequestCode)
                {
                    ExportConfig();
                }
                else
                {
                    LoadConfig();
                }
            }
        }

        /// <summary>
        /// Builds a SettingsConfig from preferences and the payment provider's settings and writes
        /// it as XML into the app's external files directory, replacing any earlier export. It then
        /// offers the file to other apps through a share chooser. This directory is not the folder
        /// LoadConfig scans, so an exported file is found there only after it is copied over.
        /// </summary>
        private void ExportConfig()
        {
            var dir = Activity.GetExternalFilesDir(null);
            var path = System.IO.Path.Combine(dir.Path, "AppShellConfig.xml");

            XmlSerializer serializer = new XmlSerializer(typeof(SettingsConfig));
            var paymentService = PaymentService.GetPaymentService();
            // A null settings list is replaced with an empty one, in which case every EFT string
            // field below stays null.
            var settings = paymentService.GetPaymentProviderSettings() ?? new System.Collections.Generic.List<Setting>();

            // Each EFT field takes the first setting with the matching key that is not marked
            // SensitiveData; a missing or sensitive setting leaves the field null. The stored
            // login password preference is not read, so only the user name is exported.
            SettingsConfig config = new SettingsConfig()
            {
                Url = PreferenceUtils.GetUrl(Context),
                UserName = PreferenceUtils.GetString(Context, "User", ""),
                EftSelectedDevice = (int)paymentService.GetPaymentServiceProvider(),
                EftApiKey = settings.FirstOrDefault(x => x.Key == SettingType.ApiKey && !x.SensitiveData)?.Value.ToString(),
                EftConnection = settings.FirstOrDefault(x => x.Key == SettingType.Connection && !x.SensitiveData)?.Value.ToString(),
                EftEnvironment = settings.FirstOrDefault(x => x.Key == SettingType.Environment && !x.SensitiveData)?.Value.ToString(),
                EftHostAddress = settings.FirstOrDefault(x => x.Key == SettingType.HostAddress && !x.SensitiveData)?.Value.ToString(),
                EftIpAddress = settings.FirstOrDefault(x => x.Key == SettingType.Address && !x.SensitiveData)?.Value.ToString(),
                EftKeyIdentifier = settings.FirstOrDefault(x => x.Key == SettingType.KeyIdentifier && !x.SensitiveData)?.Value.ToString(),
                EftMainPort = settings.FirstOrDefault(x => x.Key == SettingType.DefaultPort && !x.SensitiveData)?.Value.ToString(),
                EftMerchantId = settings.FirstOrDefault(x => x.Key == SettingType.MerchantId && !x.SensitiveData)?.Value.ToString(),
                EftPassword = settings.FirstOrDefault(x => x.Key == SettingType.Password && !x.SensitiveData)?.Value.ToString(),
                EftReceiptLineWidth = settings.FirstOrDefault(x => x.Key == SettingType.ReceiptLineWidth && !x.SensitiveData)?.Value.ToString(),
                EftSaleId = settings.FirstOrDefault(x => x.Key == SettingType.SaleId && !x.SensitiveData)?.Value.ToString(),
                EftSecondaryPort = settings.FirstOrDefault(x => x.Key == SettingType.SecondaryPort && !x.SensitiveData)?.Value.ToString(),
                EftSerialNumber = settings.FirstOrDefault(x => x.Key == SettingType.SerialNumber && !x.SensitiveData)?.Value.ToString(),
                EftSoftwareManufacturer = settings.FirstOrDefault(x => x.Key == SettingType.SoftwareManufacturer && !x.SensitiveData)?.Value.ToString(),
                EftSoftwareName = settings.FirstOrDefault(x => x.Key == SettingType.SoftwareName && !x.SensitiveData)?.Value.ToString(),
                EftSoftwareVersion = settings.FirstOrDefault(x => x.Key == SettingType.SoftwareVersion && !x.SensitiveData)?.Value.ToString(),
                EftTerminalId = settings.FirstOrDefault(x => x.Key == SettingType.TerminalId && !x.SensitiveData)?.Value.ToString(),
                EftTimeout = settings.FirstOrDefault(x => x.Key == SettingType.Timeout && !x.SensitiveData)?.Value.ToString(),
                EftUserFieldOnReceipt = settings.FirstOrDefault(x => x.Key == SettingType.UserFieldOnReceipt && !x.SensitiveData)?.Value.ToString(),
                EftVersion = settings.FirstOrDefault(x => x.Key == SettingType.Version && !x.SensitiveData)?.Value.ToString(),
                PrinterModel = PreferenceUtils.GetInt(Context, "PrinterModel", (int)PrinterModels.None),
                PrinterNetworkAddress = PreferenceUtils.GetString(Context, "PrinterIpAddress", ""),
                PrinterLanguage = PreferenceUtils.GetInt(Context, "PrinterLanguage", (int)PrinterLanguages.None),
                PrinterPrintWidth = PreferenceUtils.GetInt(Context, "PrinterPrintWidth", 0),
                PrinterSelectedDevice = PreferenceUtils.GetInt(Context, "SelectedPrinter", (int)PrinterTypes.None)
            };

            using (System.IO.StringWriter writer = new System.IO.StringWriter())
            {
                // Serialized to a string first and then written with append set to false, so the
                // file holds exactly one document.
                serializer.Serialize(writer, config);
                var xml = writer.ToString();
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    sw.Write(xml);
                }
            }

            var sendIntent = new Intent(Intent.ActionSend);
            var file = new Java.IO.File(path);
            // A content URI from FileProvider is shared instead of a file path; the authority must
            // match the provider declared for the app.
            var uri = FileProvider.GetUriForFile(Activity, "com.melrivik.appshell", file);
            sendIntent.PutExtra(Intent.ExtraSubject, "POS App Config");
            sendIntent.PutExtra(Intent.ExtraStream, uri);
            // The message/rfc822 type steers the chooser toward mail apps.
            sendIntent.SetType("message/rfc822");
            var chooser = Intent.CreateChooser(sendIntent, "Send mail...");
            // Grants the receiving app read access to the shared content URI.
            chooser.SetFlags(ActivityFlags.GrantReadUriPermission);
            Activity.StartActivity(chooser);
        }

        /// <summary>
        /// Supplies the two tabs, with Count fixed at 2: position 0 is the general settings page
        /// and any other position is the accessory page. Each page fragment is created once and
        /// cached in a property so that SettingsFragment.GoBack can reach the general page.
        /// </summary>
        private class SettingsPagerAdapter : FragmentStatePagerAdapter
        {
            readonly Context context;
            public GeneralSettingsFragment GeneralSettingsFragment { get; private set; }
            public ExternalAccessorySettingsFragment ExternalAccessorySettingsFragment { get; private set; }

            /// <summary>
            /// Constructor the Xamarin runtime uses to wrap an existing Java object; context is not
            /// set on this path.
            /// </summary>
            public SettingsPagerAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            { }

            public SettingsPagerAdapter(Context context, AndroidX.Fragment.App.FragmentManager fm) : base(fm)
            {
                this.context = context;
            }

            public override Fragment GetItem(int position)
            {
                if (position == 0)
                {
                    if (GeneralSettingsFragment == null)
                    {
                        GeneralSettingsFragment = new GeneralSettingsFragment();
                    }
                    return GeneralSettingsFragment;
                }
                else
                {
                    if (ExternalAccessorySettingsFragment == null)
                    {
                        ExternalAccessorySettingsFragment = new ExternalAccessorySettingsFragment();
                    }
                    return ExternalAccessorySettingsFragment;
                }
            }

            /// <summary>
            /// Titles come from string resources, using the same position split as GetItem.
            /// </summary>
            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                if (position == 0)
                {
                    return new Java.Lang.String(context.GetString(Resource.String.AppSettings));
                }
                else
                {
                    return new Java.Lang.String(context.GetString(Resource.String.EmbeddedPayment));
                }
            }

            public override int Count
            {
                get
                {
                    return 2;
                }
            }
        }
    }
}
