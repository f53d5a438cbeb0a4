/*
 * Settings screen for choosing and configuring a payment terminal and a receipt printer.
 * OnCreateView binds every view, fills the terminal spinner from a fixed list of accessory types,
 * and fills the printer spinner through LoadPrinters before any spinner listener is attached.
 * Picking a terminal type hands it to a static PaymentService, then LoadValues shows only the
 * input fields for which that provider returns a setting. Edits go back through AfterTextChanged,
 * which finds the edited field by keyboard focus and writes payment fields to the service and
 * printer fields to preferences. A shared pauseTextWatcher flag stops programmatic updates from
 * being written back, and the buttons start async register, unregister, connection-test and
 * test-print flows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Domain.DataModel.AppShell;
using Google.Android.Material.TextField;
using SytaNia.Dialogs;
using SytaNia.Services;
using SytaNia.Utils;
using LSPay.Domain.ExternalAccessoryManagement;
using LSPay.Factory.Droid;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Xamarin.Essentials;
using Infrastructure.Devices.Printer.Base;
using System.Net;

namespace SytaNia.Activities.Settings
{
    /// <summary>
    /// Acts as the listener for spinners, text fields, buttons and the encryption checkbox, so each
    /// callback must branch on the view's id or on which field has focus. The payment and printer
    /// sections share the view tree but are driven by different state: payment values come from
    /// PaymentService, printer values from preferences under keys such as "SelectedPrinter",
    /// "PrinterModel" and "PrinterIpAddress".
    /// </summary>
    public class ExternalAccessorySettingsFragment : Fragment,
        AdapterView.IOnItemSelectedListener,
        ITextWatcher,
#pragma warning disable CA1422
        View.IOnClickListener,
        CompoundButton.IOnCheckedChangeListener
#pragma warning restore CA1422
    {
        /// <summary>
        /// Static, so it is shared by every instance of this fragment, and each OnCreateView
        /// assigns it again from PaymentService.GetPaymentService. Every payment read and write on
        /// this screen goes through it.
        /// </summary>
        private static PaymentService paymentService;

        /// <summary>
        /// Set only while a register, unregister or connection-test operation is running.
        /// OnProgressUpdate checks it for null, so RegisterDevice sets it back to null once pairing
        /// finishes and any later progress messages are ignored.
        /// </summary>
        private AppShellProgressDialog progressDialog;

        /// <summary>
        /// Matched by position to the display names built in OnCreateView. Index i in pedSpinner
        /// maps to externalAccessoryTypes[i], so both lists must keep the same order and length.
        /// </summary>
        private List<ExternalAccessoryType> externalAccessoryTypes;
        /// <summary>
        /// Filled when a Bluetooth printer type is selected, in the same order as the names added
        /// to printerBluetoothSpinnerAdapter. The selected spinner position is then used to index
        /// this list.
        /// </summary>
        private List<BluetoothDevice> pairedDevices;
        /// <summary>
        /// Models for the current printer type, in the same order as printerModelSpinnerAdapter.
        /// Replaced on each printer-type selection, and null or empty when the type has no models.
        /// </summary>
        private List<PrinterModels> printerModels;
        /// <summary>
        /// Languages for the current printer type, in the same order as
        /// printerLanguageSpinnerAdapter. Replaced on each printer-type selection.
        /// </summary>
        private List<PrinterLanguages> printerLanguages;
        private Spinner pedSpinner;

        /// <summary>
        /// While true, AfterTextChanged and OnCheckedChanged return at once. LoadValues and the
        /// checkbox rollback set it around their own writes to widgets, so those writes are not
        /// sent back to PaymentService as if the user had typed them.
        /// </summary>
        private bool pauseTextWatcher;
        /// <summary>
        /// Matched by position to the printer names in LoadPrinters. printerSpinner position i is
        /// read as printerTypes[i].
        /// </summary>
        private List<PrinterTypes> printerTypes;
        private Spinner printerSpinner;
        private Spinner printerBluetoothSpinner;
        private Spinner printerModelSpinner;
        private Spinner printerLanguageSpinner;
        private TextView printerBluetoothTitle;
        private TextView printerModelTitle;
        private TextView printerLanguageTitle;
        private ArrayAdapter printerSpinnerAdapter;
        private ArrayAdapter printerBluetoothSpinnerAdapter;
        private ArrayAdapter printerModelSpinnerAdapter;
        private ArrayAdapter printerLanguageSpinnerAdapter;

        private Button register;
        private Button unregister;
        private Button testConnection;
        private Button testPrint;
        private LinearLayout settingsContainer;

        private TextInputLayout ipAddressLayout;
        private TextInputLayout mainPortLayout;
        private TextInputLayout secondaryPortLayout;
        private TextInputLayout timeoutLayout;
        private TextInputLayout merchantIdLayout;
        private TextInputLayout terminalIdLayout;
        private TextInputLayout receiptLineWidthLayout;
        private TextInputLayout userFieldOnReceiptLayout;
        private TextInputLayout printWidthLayout;
        private TextInputLayout printerNetworkAddressLayout;
        private TextInputLayout softwareVersionLayout;
        private TextInputLayout softwareNameLayout;
        private TextInputLayout softwareManufacturerLayout;
        private TextInputLayout serialNumberLayout;
        private TextInputLayout passwordLayout;
        private TextInputLayout hostAddressLayout;
        private TextInputLayout environmentLayout;
        private TextInputLayout apiKeyLayout;
        private TextInputLayout saleIdLayout;
        private TextInputLayout connectionLayout;
        private TextInputLayout keyIdentifierLayout;
        private TextInputLayout versionLayout;

        private EditText ipAddress;
        private EditText mainPort;
        private EditText secondaryPort;
        private CheckBox useEncryption;
        private EditText timeout;
        private EditText merchantId;
        private EditText terminalId;
        private EditText receiptLineWidth;
        private EditText userFieldOnReceipt;
        private EditText printWidth;
        private EditText printerNetworkAddress;
        private EditText softwareVersion;
        private EditText softwareName;
        private EditText softwareManufacturer;
        private EditText serialNumber;
        private EditText password;
        private EditText hostAddress;
        private EditText environment;
        private EditText apiKey;
        private EditText saleId;
        private EditText connection;
        private EditText keyIdentifier;
        private EditText version;

        /// <summary>
        /// Builds the whole screen. It binds views, registers click and check listeners, fills both
        /// top spinners and restores their saved selections. Spinner selection listeners are
        /// attached only at the end, after the initial selections are set.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.settings_external_accessory, null);

            // The static service is fetched here, before any spinner setup, because the pedSpinner
            // block below reads the stored provider from it.
            settingsContainer = view.FindViewById<LinearLayout>(Resource.Id.settingsContainer);
            paymentService = PaymentService.GetPaymentService();

            // Each setting has a TextInputLayout for visibility and error text, and an EditText
            // for the value. Code below hides and flags the layout but reads and writes the
            // EditText.
            ipAddressLayout = view.FindViewById<TextInputLayout>(Resource.Id.ipAddressLayout);
            mainPortLayout = view.FindViewById<TextInputLayout>(Resource.Id.mainPortLayout);
            secondaryPortLayout = view.FindViewById<TextInputLayout>(Resource.Id.secondaryPortLayout);
            timeoutLayout = view.FindViewById<TextInputLayout>(Resource.Id.timeoutLayout);
            merchantIdLayout = view.FindViewById<TextInputLayout>(Resource.Id.merchantIdLayout);
            terminalIdLayout = view.FindViewById<TextInputLayout>(Resource.Id.terminalIdLayout);
            receiptLineWidthLayout = view.FindViewById<TextInputLayout>(Resource.Id.receiptLineWidthLayout);
            userFieldOnReceiptLayout = view.FindViewById<TextInputLayout>(Resource.Id.userFieldOnReceiptLayout);
            printWidthLayout = view.FindViewById<TextInputLayout>(Resource.Id.printWidthLayout);
            printerNetworkAddressLayout = view.FindViewById<TextInputLayout>(Resource.Id.printerNetworkAddressLayout);
            softwareVersionLayout = view.FindViewById<TextInputLayout>(Resource.Id.softwareVersionLayout);
            softwareNameLayout = view.FindViewById<TextInputLayout>(Resource.Id.softwareNameLayout);
            softwareManufacturerLayout = view.FindViewById<TextInputLayout>(Resource.Id.softwareManufacturerLayout);
            serialNumberLayout = view.FindViewById<TextInputLayout>(Resource.Id.serialNumberLayout);
            passwordLayout = view.FindViewById<TextInputLayout>(Resource.Id.passwordLayout);
            hostAddressLayout = view.FindViewById<TextInputLayout>(Resource.Id.hostAddressLayout);
            environmentLayout = view.FindViewById<TextInputLayout>(Resource.Id.environmentLayout);
            apiKeyLayout = view.FindViewById<TextInputLayout>(Resource.Id.apiKeyLayout);
            saleIdLayout = view.FindViewById<TextInputLayout>(Resource.Id.saleIdLayout);
            connectionLayout = view.FindViewById<TextInputLayout>(Resource.Id.connectionLayout);
            keyIdentifierLayout = view.FindViewById<TextInputLayout>(Resource.Id.keyIdentifierLayout);
            versionLayout = view.FindViewById<TextInputLayout>(Resource.Id.versionLayout);

            ipAddress = view.FindViewById<EditText>(Resource.Id.ipAddress);
            mainPort = view.FindViewById<EditText>(Resource.Id.mainPort);
            secondaryPort = view.FindViewById<EditText>(Resource.Id.secondaryPort);
            useEncryption = view.FindViewById<CheckBox>(Resource.Id.useEncryption);
            timeout = view.FindViewById<EditText>(Resource.Id.timeout);
            merchantId = view.FindViewById<EditText>(Resource.Id.merchantId);
            terminalId = view.FindViewById<EditText>(Resource.Id.terminalId);
            receiptLineWidth = view.FindViewById<EditText>(Resource.Id.receiptLineWidth);
            userFieldOnReceipt = view.FindViewById<EditText>(Resource.Id.userFieldOnReceipt);
            printWidth = view.FindViewById<EditText>(Resource.Id.printWidth);
            printerNetworkAddress = view.FindViewById<EditText>(Resource.Id.printerNetworkAddress);
            softwareVersion = view.FindViewById<EditText>(Resource.Id.softwareVersion);
            softwareName = view.FindViewById<EditText>(Resource.Id.softwareName);
            softwareManufacturer = view.FindViewById<EditText>(Resource.Id.softwareManufacturer);
            serialNumber = view.FindViewById<EditText>(Resource.Id.serialNumber);
            password = view.FindViewById<EditText>(Resource.Id.password);
            hostAddress = view.FindViewById<EditText>(Resource.Id.hostAddress);
            environment = view.FindViewById<EditText>(Resource.Id.environment);
            apiKey = view.FindViewById<EditText>(Resource.Id.apiKey);
            saleId = view.FindViewById<EditText>(Resource.Id.saleId);
            connection = view.FindViewById<EditText>(Resource.Id.connection);
            keyIdentifier = view.FindViewById<EditText>(Resource.Id.keyIdentifier);
            version = view.FindViewById<EditText>(Resource.Id.version);


            // The register, unregister and testConnection buttons are shown or hidden by
            // LoadValues for each provider. The testPrint button is never hidden in this file.
            register = view.FindViewById<Button>(Resource.Id.register);
            unregister = view.FindViewById<Button>(Resource.Id.unregister);
            testConnection = view.FindViewById<Button>(Resource.Id.testConnection);
            testPrint = view.FindViewById<Button>(Resource.Id.testPrint);

            // One click listener serves all four buttons, and OnClick tells them apart by view id.
            register.SetOnClickListener(this);
            unregister.SetOnClickListener(this);
            testConnection.SetOnClickListener(this);
            testPrint.SetOnClickListener(this);

            // The checkbox writes USE_ENCRYPTION straight to the payment provider through
            // OnCheckedChanged, unlike the text fields, which go through AfterTextChanged.
            useEncryption.SetOnCheckedChangeListener(this);

            // The order here must match externalAccessoriesNames below entry for entry, because
            // the spinner position is the only link between a shown name and its type. Adding a
            // provider means adding to both lists at the same index.
            externalAccessoryTypes = new List<ExternalAccessoryType>
            {
                ExternalAccessoryType.NONE,
                ExternalAccessoryType.PAX,
                ExternalAccessoryType.NETS,
                ExternalAccessoryType.SIMULATED,
                ExternalAccessoryType.VALITOR,
                ExternalAccessoryType.ADYEN_CLOUD,
                ExternalAccessoryType.ADYEN_LOCAL
            };
            // The first four labels come from string resources and the last three are fixed text.
            // The list has seven entries, matching the seven types above.
            var externalAccessoriesNames = new List<string>
            {
                GetString(Resource.String.nopayment),
                GetString(Resource.String.pax_smpos),
                GetString(Resource.String.nets),
                GetString(Resource.String.simulated),
                "Valitor",
                "Adyen cloud",
                "Adyen local"
            };
            pedSpinner = view.FindViewById<Spinner>(Resource.Id.pedSpinner);
            var pedSpinnerAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem, externalAccessoriesNames);
            pedSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            pedSpinner.Adapter = pedSpinnerAdapter;
            // Reads the currently configured provider, passing NONE as the argument. The result
            // decides which entry the terminal spinner opens on.
            var selectedAccessory = paymentService.GetPaymentServiceProvider(ExternalAccessoryType.NONE);
            // A known provider selects its own position. For example ADYEN_CLOUD is at index 5 in
            // externalAccessoryTypes, so the spinner opens on "Adyen cloud". Any value not in the
            // list falls back to index 0, which is NONE.
            if (externalAccessoryTypes.Contains(selectedAccessory))
            {
                pedSpinner.SetSelection(externalAccessoryTypes.IndexOf(selectedAccessory));
            }
            else
            {
                pedSpinner.SetSelection(0);
            }

            // The printer adapters start empty. LoadPrinters fills the main one, and the
            // Bluetooth, model and language adapters are filled in OnItemSelected once a printer
            // type is chosen.
            printerSpinner = view.FindViewById<Spinner>(Resource.Id.printerSpinner);
            printerSpinnerAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem);
            printerSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            printerSpinner.Adapter = printerSpinnerAdapter;

            // Each of the three printer sub-selectors has a title TextView and a Spinner.
            // OnItemSelected shows or hides each pair together, depending on what the chosen
            // printer type supports.
            printerBluetoothTitle = view.FindViewById<TextView>(Resource.Id.printerBluetoothTitle);
            printerBluetoothSpinner = view.FindViewById<Spinner>(Resource.Id.printerBluetoothSpinner);
            printerBluetoothSpinnerAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem);
            printerBluetoothSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            printerBluetoothSpinner.Adapter = printerBluetoothSpinnerAdapter;

            printerModelTitle = view.FindViewById<TextView>(Resource.Id.printerModelTitle);
            printerModelSpinner = view.FindViewById<Spinner>(Resource.Id.printerModelSpinner);            
            printerModelSpinnerAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem);
            printerModelSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            printerModelSpinner.Adapter = printerModelSpinnerAdapter;

            printerLanguageTitle = view.FindViewById<TextView>(Resource.Id.printerLanguageTitle);
            printerLanguageSpinner = view.FindViewById<Spinner>(Resource.Id.printerLanguageSpinner);
            printerLanguageSpinnerAdapter = new ArrayAdapter(Activity, Android.Resource.Layout.SimpleSpinnerItem);
            printerLanguageSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            printerLanguageSpinner.Adapter = printerLanguageSpinnerAdapter;

            
            // Must run after printerSpinnerAdapter is created above, because LoadPrinters clears
            // and refills that adapter and then sets the saved selection.
            LoadPrinters();

            // Listeners are attached only after the SetSelection calls above, so those calls are
            // not sent through OnItemSelected at the moment they are made. LoadValues and the
            // printer sub-controls are filled only from selection callbacks.
            pedSpinner.OnItemSelectedListener = this;
            printerSpinner.OnItemSelectedListener = this;
            printerBluetoothSpinner.OnItemSelectedListener = this;
            printerModelSpinner.OnItemSelectedListener = this;
            printerLanguageSpinner.OnItemSelectedListener = this;

            return view;
        }       

        /// <summary>
        /// Adds this fragment as text watcher on every payment and printer text field while the
        /// fragment is resumed. OnPause removes exactly the same set, so a field added here must
        /// also be added there.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            
            // AfterTextChanged ignores which editable changed and uses Activity.CurrentFocus
            // instead. Registering on every field is therefore only what makes the callback fire
            // at all.
            ipAddress.AddTextChangedListener(this);
            mainPort.AddTextChangedListener(this);
            secondaryPort.AddTextChangedListener(this);
            timeout.AddTextChangedListener(this);
            merchantId.AddTextChangedListener(this);
            terminalId.AddTextChangedListener(this);
            receiptLineWidth.AddTextChangedListener(this);
            userFieldOnReceipt.AddTextChangedListener(this);
            printWidth.AddTextChangedListener(this);
            printerNetworkAddress.AddTextChangedListener(this);
            softwareVersion.AddTextChangedListener(this);
            softwareName.AddTextChangedListener(this);
            softwareManufacturer.AddTextChangedListener(this);
            serialNumber.AddTextChangedListener(this);
            password.AddTextChangedListener(this);
            hostAddress.AddTextChangedListener(this);
            environment.AddTextChangedListener(this);
            apiKey.AddTextChangedListener(this);
            saleId.AddTextChangedListener(this);
            connection.AddTextChangedListener(this);
            keyIdentifier.AddTextChangedListener(this);
            version.AddTextChangedListener(this);
        }

        /// <summary>
        /// Removes the watchers added in OnResume before the base pause runs. Text changed while
        /// the fragment is paused is not written to the payment service or to preferences.
        /// </summary>
        public override void OnPause()
        {
            ipAddress.RemoveTextChangedListener(this);
            mainPort.RemoveTextChangedListener(this);
            secondaryPort.RemoveTextChangedListener(this);
            timeout.RemoveTextChangedListener(this);
            merchantId.RemoveTextChangedListener(this);
            terminalId.RemoveTextChangedListener(this);
            receiptLineWidth.RemoveTextChangedListener(this);
            userFieldOnReceipt.RemoveTextChangedListener(this);
            printWidth.RemoveTextChangedListener(this);
            printerNetworkAddress.RemoveTextChangedListener(this);
            softwareVersion.RemoveTextChangedListener(this);
            softwareName.RemoveTextChangedListener(this);
            softwareManufacturer.RemoveTextChangedListener(this);
            serialNumber.RemoveTextChangedListener(this);
            password.RemoveTextChangedListener(this);
            hostAddress.RemoveTextChangedListener(this);
            environment.RemoveTextChangedListener(this);
            apiKey.RemoveTextChangedListener(this);
            saleId.RemoveTextChangedListener(this);
            connection.RemoveTextChangedListener(this);
            keyIdentifier.RemoveTextChangedListener(this);
            version.RemoveTextChangedListener(this);

            base.OnPause();
        }

        /// <summary>
        /// Hides every payment-provider field, including the encryption checkbox, so LoadValues can
        /// start from a blank state and reveal only the keys the new provider reports. The
        /// printer-related fields printWidthLayout and printerNetworkAddressLayout are left alone,
        /// because printer selection controls them.
        /// </summary>
        private void HideAllSettings()
        {
            ipAddressLayout.Visibility = ViewStates.Gone;
            mainPortLayout.Visibility = ViewStates.Gone;
            secondaryPortLayout.Visibility = ViewStates.Gone;
            timeoutLayout.Visibility = ViewStates.Gone;
            merchantIdLayout.Visibility = ViewStates.Gone;
            terminalIdLayout.Visibility = ViewStates.Gone;
            receiptLineWidthLayout.Visibility = ViewStates.Gone;
            userFieldOnReceiptLayout.Visibility = ViewStates.Gone;
            useEncryption.Visibility = ViewStates.Gone;
            softwareVersionLayout.Visibility = ViewStates.Gone;
            softwareNameLayout.Visibility = ViewStates.Gone;
            softwareManufacturerLayout.Visibility = ViewStates.Gone;
            serialNumberLayout.Visibility = ViewStates.Gone;
            passwordLayout.Visibility = ViewStates.Gone;
            hostAddressLayout.Visibility = ViewStates.Gone;
            environmentLayout.Visibility = ViewStates.Gone;
            apiKeyLayout.Visibility = ViewStates.Gone;
            saleIdLayout.Visibility = ViewStates.Gone;
            connectionLayout.Visibility = ViewStates.Gone;
            keyIdentifierLayout.Visibility = ViewStates.Gone;
            versionLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Fills the printer-type spinner and restores the saved printer type. The names list and
        /// printerTypes are matched by position, so index i in the spinner is read as
        /// printerTypes[i].
        /// </summary>
        private void LoadPrinters()
        {
            var printerNames = new List<string>()
            {
                GetString(Resource.String.pax_smpos),
                GetString(Resource.String.printer_android),
                GetString(Resource.String.printer_star),
                GetString(Resource.String.printer_epson),
                GetString(Resource.String.pax_pinpad),
                GetString(Resource.String.printer_zq110),
                GetString(Resource.String.printer_pax_sanmi_k3),
                GetString(Resource.String.printer_zq220)
            };

            // The eight types line up one-to-one with the eight names above. Changing the order or
            // adding an entry to one list needs the same change in the other.
            printerTypes = new List<PrinterTypes>()
            {
                PrinterTypes.NONE,
                PrinterTypes.ANDROID,
                PrinterTypes.STAR,
                PrinterTypes.EPSON,
                PrinterTypes.PAXA35,
                PrinterTypes.ZQ110,
                PrinterTypes.BIXOLON,
                PrinterTypes.ZQ220,
            };

            // The adapter is cleared before AddAll so repeated calls do not add the names twice,
            // and NotifyDataSetChanged refreshes the spinner with the new items.
            printerSpinnerAdapter.Clear();
            printerSpinnerAdapter.AddAll(printerNames);
            printerSpinnerAdapter.NotifyDataSetChanged();

            // The saved printer is stored as an int under "SelectedPrinter" and cast back to the
            // enum, with NONE as the default. For example, a stored EPSON is found at index 3 and
            // selected there. A stored value that is not in printerTypes falls back to position 0.
            var selectedPrinter = (PrinterTypes)PreferenceUtils.GetInt(Activity, "SelectedPrinter", (int)PrinterTypes.NONE);
            if (printerTypes.Contains(selectedPrinter))
            {
                printerSpinner.SetSelection(printerTypes.IndexOf(selectedPrinter));
            }
            else
            {
                printerSpinner.SetSelection(0);
            }
        }

        /// <summary>
        /// Rebuilds the payment section for the provider now selected in pedSpinner. It hides every
        /// field, sets button visibility by provider, then shows and fills one field for each
        /// setting the service returns. The whole body runs with pauseTextWatcher set, so the Text
        /// and Checked assignments are not saved back.
        /// </summary>
        private void LoadValues()
        {
            pauseTextWatcher = true;

            HideAllSettings();
            // Reads the type by spinner position from externalAccessoryTypes, which relies on that
            // list matching the spinner's names entry for entry.
            var selectedAccessory = externalAccessoryTypes[pedSpinner.SelectedItemPosition];

            // Button visibility by provider: NONE hides register, unregister and test connection.
            // PAX shows only test connection. NETS shows all three. Every other provider shows
            // only test connection. Fields stay hidden for NONE and PAX, because settings are
            // loaded only in the final branch.
            if (selectedAccessory == ExternalAccessoryType.NONE)
            {
                register.Visibility = ViewStates.Gone;
                unregister.Visibility = ViewStates.Gone;
                testConnection.Visibility = ViewStates.Gone;
            }
            else if (selectedAccessory == ExternalAccessoryType.PAX)
            {
                register.Visibility = ViewStates.Gone;
                unregister.Visibility = ViewStates.Gone;
                testConnection.Visibility = ViewStates.Visible;
            }
            else
            {
                if (selectedAccessory == ExternalAccessoryType.NETS)
                {
                    register.Visibility = ViewStates.Visible;
                    unregister.Visibility = ViewStates.Visible;
                }
                else
                {
                    register.Visibility = ViewStates.Gone;
                    unregister.Visibility = ViewStates.Gone;
                }
                testConnection.Visibility = ViewStates.Visible;

                // Called after OnItemSelected has already passed the new provider to
                // SetPaymentServiceProvider, so the settings returned here belong to the newly
                // selected provider.
                var settings = paymentService.GetPaymentProviderSettings();

                // Each setting whose key is matched below shows its field and fills it with
                // setting.Value.ToString(). A key with no branch is skipped. If the same key
                // appears twice, the later setting overwrites the field.
                foreach (Setting setting in settings)
                {
                    if (setting.Key == SettingType.IP_ADDRESS)
                    {
                        ipAddressLayout.Visibility = ViewStates.Visible;
                        ipAddress.Text = setting.Value.ToString();
                        // Settings marked SensitiveData are shown as masked password text, and all
                        // others as plain text. Every field below follows this same rule.
                        ipAddress.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.MAIN_PORT)
                    {
                        mainPortLayout.Visibility = ViewStates.Visible;
                        mainPort.Text = setting.Value.ToString();
                        mainPort.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.MERCHANT_ID)
                    {
                        merchantIdLayout.Visibility = ViewStates.Visible;
                        merchantId.Text = setting.Value.ToString();
                        merchantId.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.TERMINAL_ID)
                    {
                        terminalIdLayout.Visibility = ViewStates.Visible;
                        terminalId.Text = setting.Value.ToString();
                        terminalId.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.RECEIPT_LINE_WIDTH)
                    {
                        receiptLineWidthLayout.Visibility = ViewStates.Visible;
                        receiptLineWidth.Text = setting.Value.ToString();
                        receiptLineWidth.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SECONDARY_PORT)
                    {
                        secondaryPortLayout.Visibility = ViewStates.Visible;
                        secondaryPort.Text = setting.Value.ToString();
                        secondaryPort.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.TIMEOUT)
                    {
                        timeoutLayout.Visibility = ViewStates.Visible;
                        timeout.Text = setting.Value.ToString();
                        timeout.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.USE_ENCRYPTION)
                    {
                        useEncryption.Visibility = ViewStates.Visible;
                        // USE_ENCRYPTION is the only setting cast to bool rather than turned into
                        // text, so its Value must hold a bool. Setting Checked here fires
                        // OnCheckedChanged, which returns at once because pauseTextWatcher is
                        // still true.
                        useEncryption.Checked = (bool)setting.Value;
                    }
                    else if (setting.Key == SettingType.USER_FIELD_ON_RECEIPT)
                    {
                        userFieldOnReceiptLayout.Visibility = ViewStates.Visible;
                        userFieldOnReceipt.Text = setting.Value.ToString();
                        userFieldOnReceipt.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SOFTWARE_VERSION)
                    {
                        softwareVersionLayout.Visibility = ViewStates.Visible;
                        softwareVersion.Text = setting.Value.ToString();
                        softwareVersion.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SOFTWARE_NAME)
                    {
                        softwareNameLayout.Visibility = ViewStates.Visible;
                        softwareName.Text = setting.Value.ToString();
                        softwareName.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SOFTWARE_MANUFACTURER)
                    {
                        softwareManufacturerLayout.Visibility = ViewStates.Visible;
                        softwareManufacturer.Text = setting.Value.ToString();
                        softwareManufacturer.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SERIAL_NUMBER)
                    {
                        serialNumberLayout.Visibility = ViewStates.Visible;
                        serialNumber.Text = setting.Value.ToString();
                        serialNumber.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.PASSWORD)
                    {
                        passwordLayout.Visibility = ViewStates.Visible;
                        password.Text = setting.Value.ToString();
                        password.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.HOST_ADDRESS)
                    {
                        hostAddressLayout.Visibility = ViewStates.Visible;
                        hostAddress.Text = setting.Value.ToString();
                        hostAddress.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.ENVIRONMENT)
                    {
                        environmentLayout.Visibility = ViewStates.Visible;
                        environment.Text = setting.Value.ToString();
                        environment.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.API_KEY)
                    {
                        apiKeyLayout.Visibility = ViewStates.Visible;
                        apiKey.Text = setting.Value.ToString();
                        apiKey.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.SALE_ID)
                    {
                        saleIdLayout.Visibility = ViewStates.Visible;
                        saleId.Text = setting.Value.ToString();
                        saleId.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.CONNECTION)
                    {
                        connectionLayout.Visibility = ViewStates.Visible;
                        connection.Text = setting.Value.ToString();
                        connection.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.KEY_IDENTIFIER)
                    {
                        keyIdentifierLayout.Visibility = ViewStates.Visible;
                        keyIdentifier.Text = setting.Value.ToString();
                        keyIdentifier.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                    else if (setting.Key == SettingType.VERSION)
                    {
                        versionLayout.Visibility = ViewStates.Visible;
                        version.Text = setting.Value.ToString();
                        version.InputType = setting.SensitiveData ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
                    }
                }
            }

            // Cleared only after every widget has been updated. Edits typed by the user from this
            // point on are written to the service again.
            pauseTextWatcher = false;
        }


        /// <summary>
        /// Handles all five spinners, branching on the parent spinner's id. Each branch reads
        /// SelectedItemPosition from its own spinner and uses it to index the matching list field.
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            switch (parent.Id)
            {
                case Resource.Id.pedSpinner:
                    {
                        // Passes the provider to the service first, then calls LoadValues.
                        // LoadValues asks the service for the settings of whichever provider is
                        // now set, so this order must be kept.
                        var selectedDevice = externalAccessoryTypes[pedSpinner.SelectedItemPosition];
                        paymentService.SetPaymentServiceProvider(selectedDevice);
                        LoadValues();
                        break;
                    }
                case Resource.Id.printerSpinner:
                    {
                        // The chosen type is saved under "SelectedPrinter" at once, and
                        // PrintUtils.ClearPrinter is called on each type change. After that, the
                        // connection type, models, languages and print width are queried for the
                        // new type.
                        var selectedPrinter = printerTypes[printerSpinner.SelectedItemPosition];
                        PreferenceUtils.SetInt(Activity, "SelectedPrinter", (int)selectedPrinter);
                        PrintUtils.ClearPrinter();

                        // The connection type decides which address control is shown. BLUETOOTH
                        // shows the paired-device spinner, ETHERNET shows the network-address
                        // field, and any other type hides both.
                        var printerConnectionType = PrintUtils.PrinterConnectionType(selectedPrinter, Activity);
                        if (printerConnectionType == PrinterConnectionTypes.BLUETOOTH)
                        {
                            var bluetoothAdapter = BluetoothAdapter.DefaultAdapter;

                            // Takes the Bluetooth adapter's bonded devices and builds names in the
                            // same order. The position of a name in the spinner is therefore its
                            // index in pairedDevices.
                            pairedDevices = bluetoothAdapter.BondedDevices.ToList();
                            var deviceNames = new List<string>();
                            foreach (var device in pairedDevices)
                            {
                                deviceNames.Add(device.Name);
                            }
                            printerBluetoothSpinnerAdapter.Clear();
                            printerBluetoothSpinnerAdapter.AddAll(deviceNames);
                            // Restores the device saved under "PrinterBluetoothAddress" by
                            // matching its address. If there is no saved address, or the saved
                            // device is no longer paired, the spinner keeps its default position.
                            var previousAddress = PreferenceUtils.GetString(Activity, "PrinterBluetoothAddress", "");
                            if (!string.IsNullOrEmpty(previousAddress))
                            {
                                var previous = pairedDevices.FirstOrDefault(x => x.Address == previousAddress);
                                if (previous != null)
                                {
                                    printerBluetoothSpinner.SetSelection(pairedDevices.IndexOf(previous));
                                }
                            }

                            printerNetworkAddressLayout.Visibility = ViewStates.Gone;
                            printerBluetoothTitle.Visibility = ViewStates.Visible;
                            printerBluetoothSpinner.Visibility = ViewStates.Visible;
                        }
                        else if (printerConnectionType == PrinterConnectionTypes.ETHERNET)
                        {
                            printerBluetoothTitle.Visibility = ViewStates.Gone;
                            printerBluetoothSpinner.Visibility = ViewStates.Gone;
                            printerNetworkAddressLayout.Visibility = ViewStates.Visible;
                            // Shows the saved "PrinterIpAddress" and fills the field with it.
                            // AfterTextChanged only saves the field that has focus, so this
                            // assignment is not validated or saved again unless that field is
                            // focused.
                            printerNetworkAddress.Text = PreferenceUtils.GetString(Activity, "PrinterIpAddress", "");
                        }
                        else
                        {
                            printerBluetoothTitle.Visibility = ViewStates.Gone;
                            printerBluetoothSpinner.Visibility = ViewStates.Gone;
                            printerNetworkAddressLayout.Visibility = ViewStates.Gone;
                        }

                        // A null or empty model list hides the model selector, since the ?.Count >
                        // 0 test is false in both cases.
                        printerModels = PrintUtils.PrinterModels(selectedPrinter, Activity);
                        if (printerModels?.Count > 0)
                        {
                            printerModelTitle.Visibility = ViewStates.Visible;
                            printerModelSpinner.Visibility = ViewStates.Visible;

                            printerModelSpinnerAdapter.Clear();
                            printerModelSpinnerAdapter.AddAll(printerModels);
                            // The saved model is compared as an int with each model offered for
                            // this printer. If none matches, FirstOrDefault gives the enum's
                            // default value, and the selection is moved only when the match
                            // differs from NONE.
                            var previousModel = PreferenceUtils.GetInt(Activity, "PrinterModel", (int)PrinterModels.NONE);
                            var previous = printerModels.FirstOrDefault(x => (int)x == previousModel);
                            if (previous != PrinterModels.NONE)
                            {
                                printerModelSpinner.SetSelection(printerModels.IndexOf(previous));
                            }
                        }
                        else
                        {
                            printerModelTitle.Visibility = ViewStates.Gone;
                            printerModelSpinner.Visibility = ViewStates.Gone;
                        }

                        // Languages follow the same pattern as models. The list is replaced, the
                        // selector is hidden when the list is null or empty, and the saved
                        // "PrinterLanguage" is restored only when it is one of the offered values.
                        printerLanguages = PrintUtils.PrinterLanguages(selectedPrinter, Activity);
                        if (printerLanguages?.Count > 0)
                        {
                            printerLanguageTitle.Visibility = ViewStates.Visible;
                            printerLanguageSpinner.Visibility = ViewStates.Visible;

                            printerLanguageSpinnerAdapter.Clear();
                            printerLanguageSpinnerAdapter.AddAll(printerLanguages);
                            var previousLanguage = PreferenceUtils.GetInt(Activity, "PrinterLanguage", (int)PrinterLanguages.NONE);
                            var previous = printerLanguages.FirstOrDefault(x => (int)x == previousLanguage);
                            if (previous != PrinterLanguages.NONE)
                            {
                                printerLanguageSpinner.SetSelection(printerLanguages.IndexOf(previous));
                            }
                        }
                        else
                        {
                            printerLanguageTitle.Visibility = ViewStates.Gone;
                            printerLanguageSpinner.Visibility = ViewStates.Gone;
                        }

                        // Print width is shown only for printer types that use it. An empty field
                        // is filled from "PrinterPrintWidth", or with 48 when nothing is stored. A
                        // field that already holds text keeps it when the printer type changes.
                        if (PrintUtils.PrinterUsesPrintWidth(selectedPrinter, Activity))
                        {
                            if (string.IsNullOrEmpty(printWidth.Text))
                            {
                                var width = PreferenceUtils.GetInt(Activity, "PrinterPrintWidth", 48);
                                printWidth.Text = width.ToString();
                            }                            
                            printWidthLayout.Visibility = ViewStates.Visible;
                        }
                        else
                        {
                            printWidthLayout.Visibility = ViewStates.Gone;
                        }

                        break;
                    }
                // Saves the MAC-style address of the device at the selected position, so the
                // choice is restored by address rather than by position the next time the list is
                // built.
                case Resource.Id.printerBluetoothSpinner:
                    {
                        var selectedDevice = pairedDevices[printerBluetoothSpinner.SelectedItemPosition];
                        PreferenceUtils.SetString(Activity, "PrinterBluetoothAddress", selectedDevice.Address);
                        break;
                    }
                // Models and languages are saved as their int enum values under "PrinterModel" and
                // "PrinterLanguage". The printer-type branch reads them back the same way.
                case Resource.Id.printerModelSpinner:
                    {
                        var selectedModel = printerModels[printerModelSpinner.SelectedItemPosition];
                        PreferenceUtils.SetInt(Activity, "PrinterModel", (int)selectedModel);
                        break;
                    }
                case Resource.Id.printerLanguageSpinner:
                    {
                        var selectedLanguage = printerLanguages[printerLanguageSpinner.SelectedItemPosition];
                        PreferenceUtils.SetInt(Activity, "PrinterLanguage", (int)selectedLanguage);
                        break;
                    }
            }
        }


        /// <summary>
        /// Called for any watched field, but it identifies the field by Activity.CurrentFocus, not
        /// by the editable s. A change to a field without focus, such as a programmatic assignment,
        /// is therefore ignored. Payment fields are written to PaymentService and their error is
        /// cleared, and an exception from the service marks that field with
        /// payment_provider_setting_error. The two printer fields are checked here and saved to
        /// preferences.
        /// </summary>
        public void AfterTextChanged(IEditable s)
        {
            if (pauseTextWatcher) return;

            var currentFocus = Activity.CurrentFocus;
            if (currentFocus is EditText editText)
            {
                try
                {
                    // Each payment field sends its full current text to the service as its
                    // SettingType on every change, so a value is saved one keystroke at a time.
                    // The service can throw to reject a value, and the catch below then shows the
                    // error under that field.
                    if (editText == ipAddress)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.IP_ADDRESS, ipAddress.Text);
                        ipAddressLayout.Error = string.Empty;
                        ipAddressLayout.ErrorEnabled = false;
                    }
                    else if (editText == mainPort)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.MAIN_PORT, mainPort.Text);
                        mainPortLayout.Error = string.Empty;
                        mainPortLayout.ErrorEnabled = false;
                    }
                    else if (editText == secondaryPort)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SECONDARY_PORT, secondaryPort.Text);
                        secondaryPortLayout.Error = string.Empty;
                        secondaryPortLayout.ErrorEnabled = false;
                    }
                    else if (editText == timeout)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.TIMEOUT, timeout.Text);
                        timeoutLayout.Error = string.Empty;
                        timeoutLayout.ErrorEnabled = false;
                    }
                    else if (editText == merchantId)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.MERCHANT_ID, merchantId.Text);
                        merchantIdLayout.Error = string.Empty;
                        merchantIdLayout.ErrorEnabled = false;
                    }
                    else if (editText == terminalId)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.TERMINAL_ID, terminalId.Text);
                        terminalIdLayout.Error = string.Empty;
                        terminalIdLayout.ErrorEnabled = false;
                    }
                    else if (editText == receiptLineWidth)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.RECEIPT_LINE_WIDTH, receiptLineWidth.Text);
                        receiptLineWidthLayout.Error = string.Empty;
                        receiptLineWidthLayout.ErrorEnabled = false;
                    }
                    else if (editText == userFieldOnReceipt)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.USER_FIELD_ON_RECEIPT, userFieldOnReceipt.Text);
                        userFieldOnReceiptLayout.Error = string.Empty;
                        userFieldOnReceiptLayout.ErrorEnabled = false;
                    }
                    else if (editText == softwareVersion)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SOFTWARE_VERSION, softwareVersion.Text);
                        softwareVersionLayout.Error = string.Empty;
                        softwareVersionLayout.ErrorEnabled = false;
                    }
                    else if (editText == softwareName)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SOFTWARE_NAME, softwareName.Text);
                        softwareNameLayout.Error = string.Empty;
                        softwareNameLayout.ErrorEnabled = false;
                    }
                    else if (editText == softwareManufacturer)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SOFTWARE_MANUFACTURER, softwareManufacturer.Text);
                        softwareManufacturerLayout.Error = string.Empty;
                        softwareManufacturerLayout.ErrorEnabled = false;
                    }
                    else if (editText == serialNumber)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SERIAL_NUMBER, serialNumber.Text);
                        serialNumberLayout.Error = string.Empty;
                        serialNumberLayout.ErrorEnabled = false;
                    }
                    else if (editText == password)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.PASSWORD, password.Text);
                        passwordLayout.Error = string.Empty;
                        passwordLayout.ErrorEnabled = false;
                    }
                    else if (editText == hostAddress)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.HOST_ADDRESS, hostAddress.Text);
                        hostAddressLayout.Error = string.Empty;
                        hostAddressLayout.ErrorEnabled = false;
                    }
                    else if (editText == environment)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.ENVIRONMENT, environment.Text);
                        environmentLayout.Error = string.Empty;
                        environmentLayout.ErrorEnabled = false;
                    }
                    else if (editText == apiKey)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.API_KEY, apiKey.Text);
                        apiKeyLayout.Error = string.Empty;
                        apiKeyLayout.ErrorEnabled = false;
                    }
                    else if (editText == saleId)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.SALE_ID, saleId.Text);
                        saleIdLayout.Error = string.Empty;
                        saleIdLayout.ErrorEnabled = false;
                    }
                    else if (editText == connection)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.CONNECTION, connection.Text);
                        connectionLayout.Error = string.Empty;
                        connectionLayout.ErrorEnabled = false;
                    }
                    else if (editText == keyIdentifier)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.KEY_IDENTIFIER, keyIdentifier.Text);
                        keyIdentifierLayout.Error = string.Empty;
                        keyIdentifierLayout.ErrorEnabled = false;
                    }
                    else if (editText == version)
                    {
                        paymentService.SetPaymentProviderSetting(SettingType.VERSION, version.Text);
                        versionLayout.Error = string.Empty;
                        versionLayout.ErrorEnabled = false;
                    }
                    else if (editText == printWidth)
                    {
                        // The width must parse as an int. For example, "48" saves 48 under
                        // "PrinterPrintWidth" and clears the error, while "4a" shows
                        // print_width_error and leaves the stored width unchanged.
                        if (!int.TryParse(printWidth.Text, out int width))
                        {
                            printWidthLayout.Error = GetString(Resource.String.print_width_error);
                            printWidthLayout.ErrorEnabled = true;
                        }
                        else
                        {
                            printWidthLayout.Error = "";
                            printWidthLayout.ErrorEnabled = false;

                            PreferenceUtils.SetInt(Activity, "PrinterPrintWidth", width);
                        }
                    }
                    else if (editText == printerNetworkAddress)
                    {
                        var isValidIP = IPAddress.TryParse(printerNetworkAddress.Text, out IPAddress address);
                        if (string.IsNullOrEmpty(printerNetworkAddress.Text) || !isValidIP)
                        {
                            printerNetworkAddressLayout.Error = GetString(Resource.String.connection_type_wifi_error);
                            printerNetworkAddressLayout.ErrorEnabled = true;
                        }
                        else
                        {
                            printerNetworkAddressLayout.Error = "";
                            printerNetworkAddressLayout.ErrorEnabled = false;

                            PreferenceUtils.SetString(Activity, "PrinterIpAddress", address.ToString());
                        }
                    }
                }
                catch (Exception)
                {
                    // Only payment fields get a branch here. The message is the same for every
                    // field, and only the layout of the focused field is marked.
                    var errorMessage = GetString(Resource.String.payment_provider_setting_error);
                    if (editText == ipAddress)
                    {
                        ipAddressLayout.Error = errorMessage;
                        ipAddressLayout.ErrorEnabled = true;
                    }
                    else if (editText == mainPort)
                    {
                        mainPortLayout.Error = errorMessage;
                        mainPortLayout.ErrorEnabled = true;
                    }
                    else if (editText == secondaryPort)
                    {
                        secondaryPortLayout.Error = errorMessage;
                        secondaryPortLayout.ErrorEnabled = true;
                    }
                    else if (editText == timeout)
                    {
                        timeoutLayout.Error = errorMessage;
                        timeoutLayout.ErrorEnabled = true;
                    }
                    else if (editText == merchantId)
                    {
                        merchantIdLayout.Error = errorMessage;
                        merchantIdLayout.ErrorEnabled = true;
                    }
                    else if (editText == terminalId)
                    {
                        terminalIdLayout.Error = errorMessage;
                        terminalIdLayout.ErrorEnabled = true;
                    }
                    else if (editText == receiptLineWidth)
                    {
                        receiptLineWidthLayout.Error = errorMessage;
                        receiptLineWidthLayout.ErrorEnabled = true;
                    }
                    else if (editText == userFieldOnReceipt)
                    {
                        userFieldOnReceiptLayout.Error = errorMessage;
                        userFieldOnReceiptLayout.ErrorEnabled = true;
                    }
                    else if (editText == softwareVersion)
                    {
                        softwareVersionLayout.Error = errorMessage;
                        softwareVersionLayout.ErrorEnabled = true;
                    }
                    else if (editText == softwareName)
                    {
                        softwareNameLayout.Error = errorMessage;
                        softwareNameLayout.ErrorEnabled = true;
                    }
                    else if (editText == softwareManufacturer)
                    {
                        softwareManufacturerLayout.Error = errorMessage;
                        softwareManufacturerLayout.ErrorEnabled = true;
                    }
                    else if (editText == serialNumber)
                    {
                        serialNumberLayout.Error = errorMessage;
                        serialNumberLayout.ErrorEnabled = true;
                    }
                    else if (editText == password)
                    {
                        passwordLayout.Error = errorMessage;
                        passwordLayout.ErrorEnabled = true;
                    }
                    else if (editText == hostAddress)
                    {
                        hostAddressLayout.Error = errorMessage;
                        hostAddressLayout.ErrorEnabled = true;
                    }
                    else if (editText == environment)
                    {
                        environmentLayout.Error = errorMessage;
                        environmentLayout.ErrorEnabled = true;
                    }
                    else if (editText == apiKey)
                    {
                        apiKeyLayout.Error = errorMessage;
                        apiKeyLayout.ErrorEnabled = true;
                    }
                    else if (editText == saleId)
                    {
                        saleIdLayout.Error = errorMessage;
                        saleIdLayout.ErrorEnabled = true;
                    }
                    else if (editText == connection)
                    {
                        connectionLayout.Error = errorMessage;
                        connectionLayout.ErrorEnabled = true;
                    }
                    else if (editText == keyIdentifier)
                    {
                        keyIdentifierLayout.Error = errorMessage;
                        keyIdentifierLayout.ErrorEnabled = true;
                    }
                    else if (editText == version)
                    {
                        versionLayout.Error = errorMessage;
                        versionLayout.ErrorEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Required by ITextWatcher. All the work happens in AfterTextChanged.
        /// </summary>
        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }

        /// <summary>
        /// Required by IOnItemSelectedListener. Nothing is saved or reset when a spinner's
        /// selection becomes empty.
        /// </summary>
        public void OnNothingSelected(AdapterView parent)
        {
        }

        /// <summary>
        /// Pairs the selected terminal through PaymentService while a progress dialog shows the
        /// pairing messages the service sends. The PairEvent handler is added just before the await
        /// and removed just after. Setting progressDialog back to null makes OnProgressUpdate
        /// ignore any events that arrive late. A result dialog then reports success or failure.
        /// </summary>
        private async void RegisterDevice()
        {
            progressDialog = new AppShellProgressDialog(Activity);
            progressDialog.Show();
            paymentService.PairEvent += OnProgressUpdate;
            bool result = await paymentService.PairDeviceAsync();
            paymentService.PairEvent -= OnProgressUpdate;
            progressDialog.Hide();
            progressDialog = null;

            AsyncDialog dialog = new AsyncDialog(Activity);
            dialog.SetPositiveButton(Resource.String.okay);
            if (result)
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Register Device success");
                dialog.SetMessage(Resource.String.register_success);
            }
            else
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Register Device fail");
                dialog.SetMessage(Resource.String.register_fail);
            }
            await dialog.Show();
        }

        /// <summary>
        /// Forwards each pairing message to the progress dialog. The null check covers events that
        /// arrive when no pairing dialog is active.
        /// </summary>
        private void OnProgressUpdate(object sender, string message)
        {
            if (progressDialog != null)
            {
                progressDialog.SetMessage(message);
            }
        }

        /// <summary>
        /// Unpairs with a fixed progress message and receives no progress events. The outcome is
        /// logged and shown in an AsyncDialog with one okay button.
        /// </summary>
        private async void UnregisterDevice()
        {
            progressDialog = new AppShellProgressDialog(Activity);
            progressDialog.SetMessage(GetString(Resource.String.unpair_message));
            progressDialog.Show();

            var result = await paymentService.UnpairDeviceAsync();
            progressDialog.Hide();

            AsyncDialog dialog = new AsyncDialog(Activity);
            dialog.SetPositiveButton(Resource.String.okay);
            if (result)
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Unregister Device success");
                dialog.SetMessage(Resource.String.unregister_success);
            }
            else
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Unregister Device fail");
                dialog.SetMessage(Resource.String.unregister_fail);
            }
            await dialog.Show();
        }

        /// <summary>
        /// Asks the service for the connection status. Only CONNECTION_OK counts as success, and
        /// every other status value shows connection_error.
        /// </summary>
        private async void TestConnection()
        {
            progressDialog = new AppShellProgressDialog(Activity);
            progressDialog.SetMessage(GetString(Resource.String.connection_test_message));
            progressDialog.Show();

            var connectionStatus = await paymentService.GetConnectionStatus();
            progressDialog.Hide();

            AsyncDialog dialog = new AsyncDialog(Activity);
            dialog.SetPositiveButton(Resource.String.okay);
            if (connectionStatus == ConnectionStatus.CONNECTION_OK)
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Test connection success");
                dialog.SetMessage(Resource.String.connection_ok);
            }
            else
            {
                LogService.Log(LogLevel.Verbose,"External Settings: Test connection fail");
                dialog.SetMessage(Resource.String.connection_error);
            }
            await dialog.Show();
        }

        /// <summary>
        /// Dispatches button clicks by view id. Register, unregister and test connection are async
        /// void methods started without waiting for them, so the click returns while they run. The
        /// test-print branch is awaited within this async void handler.
        /// </summary>
        public async void OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.register:
                    RegisterDevice();
                    break;
                case Resource.Id.unregister:
                    UnregisterDevice();
                    break;
                case Resource.Id.testConnection:
                    TestConnection();
                    break;
#pragma warning disable CS0618
                // Builds one test receipt of three lines with the same text, in normal, large and
                // bold styles. It is wrapped in a list of receipts because Print takes a list of
                // receipts, and the last argument is passed as null.
                case Resource.Id.testPrint:
                    var testReceipt = new List<PrintLine>()
                    {
                        new PrintLine {FontSize = FontSize.Normal, FontType = FontType.Normal, LineType = PrintLineType.Text, Text = "Printer test successful"},
                        new PrintLine {FontSize = FontSize.Large, FontType = FontType.Normal, LineType = PrintLineType.Text, Text = "Printer test successful"},
                        new PrintLine {FontSize = FontSize.Normal, FontType = FontType.Bold, LineType = PrintLineType.Text, Text = "Printer test successful"}
                    };

                    PrinterService printerService = new PrinterService();

                    await printerService.Print(Activity, new List<List<PrintLine>>() { testReceipt }, null);
#pragma warning restore CS0618
                    break;
            }
        }

        /// <summary>
        /// Writes the checkbox state to the provider as USE_ENCRYPTION. It returns at once while
        /// pauseTextWatcher is set, which covers LoadValues filling the box and the rollback below.
        /// </summary>
        public async void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if (pauseTextWatcher) return;

            if (buttonView.Id == Resource.Id.useEncryption)
            {
                try
                {
                    paymentService.SetPaymentProviderSetting(SettingType.USE_ENCRYPTION, useEncryption.Checked);
                }
                catch (Exception)
                {
                    // If the service rejects the value, the checkbox is flipped back with the flag
                    // raised. Without the flag, the flip would fire this method again and try to
                    // write the rejected value's opposite. An error dialog follows.
                    pauseTextWatcher = true;
                    useEncryption.Checked = !useEncryption.Checked;
                    pauseTextWatcher = false;

                    AsyncDialog dialog = new AsyncDialog(Activity);
                    dialog.SetMessage(Resource.String.use_encryption_error);
                    dialog.SetPositiveButton(Resource.String.okay);
                    await dialog.Show();
                }
            }
        }
    }
}
