namespace SytaNia
{
  public partial class Resource
  {
    public partial class Attribute
    {
    }
    public partial class Color
    {
      public const int accent = 0x7f040007;
      public const int app_option_color = 0x7f040003;
      public const int app_primary_color = 0x7f040000;
      public const int app_primary_light_variant_color = 0x7f040002;
      public const int app_secondary_color = 0x7f040001;
      public const int app_time_background = 0x7f040005;
      public const int app_time_color = 0x7f040004;
      public const int customTabs = 0x7f040006;
    }
    public partial class Drawable
    {
      public const int ic_launcher = 0x7f020000;
      public const int ic_lock_small = 0x7f020001;
      public const int ic_settings_launcher = 0x7f020002;
      public const int ic_username_small = 0x7f020003;
      public const int ic_world_small = 0x7f020004;
      public const int rounded_corner_tabs = 0x7f020005;
    }
    public partial class Id
    {
      public const int SpinnerLogLevel = 0x7f070020;
      public const int WebView = 0x7f070023;
      public const int action_emailAppShell = 0x7f070062;
      public const int action_emailMelveDex = 0x7f070063;
      public const int action_level = 0x7f070061;
      public const int apiKey = 0x7f070046;
      public const int apiKeyLayout = 0x7f070045;
      public const int btnRunPOS = 0x7f070022;
      public const int chckLandscapeOrientation = 0x7f070021;
      public const int connection = 0x7f07004a;
      public const int connectionLayout = 0x7f070049;
      public const int container = 0x7f070000;
      public const int environment = 0x7f070044;
      public const int environmentLayout = 0x7f070043;
      public const int hostAddress = 0x7f070042;
      public const int hostAddressLayout = 0x7f070041;
      public const int input_company = 0x7f070018;
      public const int input_company_text = 0x7f070017;
      public const int input_computer_name = 0x7f070010;
      public const int input_computer_name_text = 0x7f07000f;
      public const int input_page = 0x7f070016;
      public const int input_page_text = 0x7f070015;
      public const int input_port = 0x7f070012;
      public const int input_port_text = 0x7f070011;
      public const int input_pos_url = 0x7f07000b;
      public const int input_settings_password = 0x7f07001f;
      public const int input_settings_username = 0x7f07001e;
      public const int input_tenant = 0x7f07001a;
      public const int input_tenant_text = 0x7f070019;
      public const int input_web_service = 0x7f070014;
      public const int input_web_service_text = 0x7f070013;
      public const int ipAddress = 0x7f070028;
      public const int ipAddressLayout = 0x7f070027;
      public const int item_body = 0x7f070006;
      public const int item_title = 0x7f070005;
      public const int keyIdentifier = 0x7f07004c;
      public const int keyIdentifierLayout = 0x7f07004b;
      public const int logRecyclerView = 0x7f070003;
      public const int mainPort = 0x7f07002a;
      public const int mainPortLayout = 0x7f070029;
      public const int menu_error_log = 0x7f070064;
      public const int menu_export_config = 0x7f070065;
      public const int menu_import_config = 0x7f070066;
      public const int merchantId = 0x7f070030;
      public const int merchantIdLayout = 0x7f07002f;
      public const int password = 0x7f070040;
      public const int passwordLayout = 0x7f07003f;
      public const int pedSpinner = 0x7f070025;
      public const int printWidth = 0x7f07005d;
      public const int printWidthLayout = 0x7f07005c;
      public const int printerBluetoothSpinner = 0x7f070055;
      public const int printerBluetoothTitle = 0x7f070054;
      public const int printerLanguageSpinner = 0x7f07005b;
      public const int printerLanguageTitle = 0x7f07005a;
      public const int printerModelSpinner = 0x7f070059;
      public const int printerModelTitle = 0x7f070058;
      public const int printerNetworkAddress = 0x7f070057;
      public const int printerNetworkAddressLayout = 0x7f070056;
      public const int printerSpinner = 0x7f070053;
      public const int progressBar = 0x7f070024;
      public const int radioButtonHttp = 0x7f07000d;
      public const int radioButtonHttps = 0x7f07000e;
      public const int radioButtonNormalUrl = 0x7f070009;
      public const int radioButtonSimplifiedUrl = 0x7f07000a;
      public const int radioUrlHttpType = 0x7f07000c;
      public const int radioUrlType = 0x7f070008;
      public const int receiptLineWidth = 0x7f070034;
      public const int receiptLineWidthLayout = 0x7f070033;
      public const int register = 0x7f070050;
      public const int saleId = 0x7f070048;
      public const int saleIdLayout = 0x7f070047;
      public const int secondaryPort = 0x7f07002c;
      public const int secondaryPortLayout = 0x7f07002b;
      public const int serialNumber = 0x7f07003e;
      public const int serialNumberLayout = 0x7f07003d;
      public const int settingsContainer = 0x7f070026;
      public const int simplifiedUrlCopyButton = 0x7f07001d;
      public const int simplifiedUrlLayout = 0x7f07001b;
      public const int simplifiedUrlText = 0x7f07001c;
      public const int softwareManufacturer = 0x7f07003c;
      public const int softwareManufacturerLayout = 0x7f07003b;
      public const int softwareName = 0x7f07003a;
      public const int softwareNameLayout = 0x7f070039;
      public const int softwareVersion = 0x7f070038;
      public const int softwareVersionLayout = 0x7f070037;
      public const int tablayout = 0x7f070002;
      public const int tabsSettings = 0x7f070060;
      public const int terminalId = 0x7f070032;
      public const int terminalIdLayout = 0x7f070031;
      public const int testConnection = 0x7f070052;
      public const int testPrint = 0x7f07005e;
      public const int text_settings_version = 0x7f070007;
      public const int timeout = 0x7f07002e;
      public const int timeoutLayout = 0x7f07002d;
      public const int type_view = 0x7f070004;
      public const int unregister = 0x7f070051;
      public const int useEncryption = 0x7f07004f;
      public const int userFieldOnReceipt = 0x7f070036;
      public const int userFieldOnReceiptLayout = 0x7f070035;
      public const int version = 0x7f07004e;
      public const int versionLayout = 0x7f07004d;
      public const int viewpager = 0x7f070001;
      public const int viewpagerSettingsContainer = 0x7f07005f;
    }
    public partial class Layout
    {
      public const int activity_settings = 0x7f030000;
      public const int error_log = 0x7f030001;
      public const int error_log_fragment = 0x7f030002;
      public const int error_log_row = 0x7f030003;
      public const int fragment_settings_general = 0x7f030004;
      public const int main = 0x7f030005;
      public const int settings_external_accessory = 0x7f030006;
      public const int SettingsFragmentLayout = 0x7f030007;
    }
    public partial class Menu
    {
      public const int LoadingMenu = 0x7f060000;
      public const int logMenu = 0x7f060001;
      public const int menu_settings_app = 0x7f060002;
    }
    public partial class String
    {
      public const int AppSettings = 0x7f050002;
      public const int CameraStoragePermissionNeeded = 0x7f050004;
      public const int Choose = 0x7f050005;
      public const int ConfigEftDevice = 0x7f050006;
      public const int ConfigNavUrl = 0x7f050007;
      public const int ConfigPrinter = 0x7f050008;
      public const int CouldNotOpenConfig = 0x7f050009;
      public const int EmbeddedPayment = 0x7f050003;
      public const int LoadConfigFromFileNotFound = 0x7f05000a;
      public const int No = 0x7f05000b;
      public const int ReadFromFileConfig = 0x7f05000d;
      public const int SettingsConfigUpdate = 0x7f05000e;
      public const int TryGivingPermissionFromSettingsDetails = 0x7f05000f;
      public const int Yes = 0x7f05000c;
      public const int alert_ok = 0x7f050010;
      public const int app_name = 0x7f050000;
      public const int app_settings_name = 0x7f050001;
      public const int app_settings_version = 0x7f050011;
      public const int app_settings_version_code = 0x7f050012;
      public const int connection_error = 0x7f050013;
      public const int connection_ok = 0x7f050014;
      public const int connection_test_message = 0x7f050015;
      public const int connection_type_wifi_error = 0x7f050016;
      public const int copied_to_clipboard = 0x7f050017;
      public const int hint_apiKey = 0x7f050056;
      public const int hint_company = 0x7f050040;
      public const int hint_computer_name = 0x7f05003c;
      public const int hint_connection = 0x7f050058;
      public const int hint_environment = 0x7f050055;
      public const int hint_hostAddress = 0x7f050054;
      public const int hint_ipAddress = 0x7f050048;
      public const int hint_keyIdentifier = 0x7f050059;
      public const int hint_mainPort = 0x7f050049;
      public const int hint_merchantId = 0x7f05004c;
      public const int hint_page = 0x7f05003f;
      public const int hint_password = 0x7f050043;
      public const int hint_port = 0x7f05003d;
      public const int hint_pos_url = 0x7f050039;
      public const int hint_printWidth = 0x7f050064;
      public const int hint_printerNetworkAddress = 0x7f050061;
      public const int hint_receiptLineWidth = 0x7f05004e;
      public const int hint_saleId = 0x7f050057;
      public const int hint_secondaryPort = 0x7f05004a;
      public const int hint_serialNumber = 0x7f050053;
      public const int hint_softwareManufacturer = 0x7f050052;
      public const int hint_softwareName = 0x7f050051;
      public const int hint_softwareVersion = 0x7f050050;
      public const int hint_tenant = 0x7f050041;
      public const int hint_terminalId = 0x7f05004d;
      public const int hint_timeout = 0x7f05004b;
      public const int hint_userFieldOnReceipt = 0x7f05004f;
      public const int hint_username = 0x7f050042;
      public const int hint_version = 0x7f05005a;
      public const int hint_web_service = 0x7f05003e;
      public const int http = 0x7f05003a;
      public const int https = 0x7f05003b;
      public const int label_log_level = 0x7f050044;
      public const int label_payment = 0x7f050047;
      public const int label_printer = 0x7f05005f;
      public const int label_printer_bluetooth = 0x7f050060;
      public const int label_printer_language = 0x7f050063;
      public const int label_printer_model = 0x7f050062;
      public const int landscape_orientation = 0x7f050045;
      public const int log_error = 0x7f050018;
      public const int log_level_debug = 0x7f05001f;
      public const int log_level_verbose = 0x7f05001e;
      public const int log_title_appshell = 0x7f050019;
      public const int log_title_melvedex = 0x7f05001a;
      public const int menu_email_appshell = 0x7f050067;
      public const int menu_email_melvedex = 0x7f050068;
      public const int menu_error_log = 0x7f050069;
      public const int menu_export_config = 0x7f05006a;
      public const int menu_import_config = 0x7f05006b;
      public const int menu_level = 0x7f050066;
      public const int menu_log_additional_info = 0x7f05001b;
      public const int menu_log_error = 0x7f05001c;
      public const int menu_log_information = 0x7f05001d;
      public const int nets = 0x7f050020;
      public const int nopayment = 0x7f050021;
      public const int okay = 0x7f050022;
      public const int pax_pinpad = 0x7f050023;
      public const int pax_smpos = 0x7f050024;
      public const int payment_provider_setting_error = 0x7f050025;
      public const int pressBackExit = 0x7f050026;
      public const int print_width_error = 0x7f050027;
      public const int printer_android = 0x7f050028;
      public const int printer_epson = 0x7f050029;
      public const int printer_pax_sanmi_k3 = 0x7f05002a;
      public const int printer_star = 0x7f05002b;
      public const int printer_zq110 = 0x7f05002c;
      public const int printer_zq220 = 0x7f05002d;
      public const int register = 0x7f05005c;
      public const int register_fail = 0x7f05002e;
      public const int register_success = 0x7f05002f;
      public const int run_pos = 0x7f050046;
      public const int simulated = 0x7f050030;
      public const int test_connection = 0x7f05005e;
      public const int test_print = 0x7f050065;
      public const int unpair_message = 0x7f050031;
      public const int unregister = 0x7f05005d;
      public const int unregister_fail = 0x7f050032;
      public const int unregister_success = 0x7f050033;
      public const int url_error_computername = 0x7f050034;
      public const int url_error_webservice = 0x7f050035;
      public const int url_normal = 0x7f050037;
      public const int url_simplified = 0x7f050038;
      public const int use_encryption = 0x7f05005b;
      public const int use_encryption_error = 0x7f050036;
    }
  }
}
