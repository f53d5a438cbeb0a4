/*
 * Manages one process-wide payment-accessory manager, picked by a provider type stored in the app
 * settings, and exposes connection, pairing, barcode scanning and payment operations through it.
 * GetEaManagement builds that manager from the plugin factory on first use and caches it until
 * Clear drops it. Clear runs on a provider change or after a connection is torn down, and nearly
 * every other method goes through GetEaManagement. Purchase, void, refund, last-transaction and
 * cancel calls convert the app's amount breakdown into a request and then branch. An IPED device
 * is driven inline, inside an optional session, and returns a response; an IPIS device gets an
 * Android Intent, and its answer comes back later through GetPisTransactionResponse. The Sync
 * variants block on the async ones through AsyncContext.Run, and events pass connection changes,
 * barcode reads, progress text and pairing codes on to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Util;
using Domain.DataModel.AppShell.NavObjects;
using LSPay;
using LSPay.Domain;
using LSPay.Domain.ExternalAccessoryManagement;
using LSPay.Domain.EFT;
using LSPay.Factory.Droid;
using LSRetail.Omni.Domain.DataModel.Base;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.Services.Base.Logs;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Android.App;
using Application = Android.App.Application;
using AmountBreakdown = Domain.DataModel.AppShell.NavObjects.AmountBreakdown;
using Setting = LSPay.Domain.ExternalAccessoryManagement.Setting;
using SettingType = LSPay.Domain.ExternalAccessoryManagement.SettingType;
using Nito.AsyncEx;

namespace SytaNia
{
    /// <summary>
    /// Singleton: the only constructor is private, so instances come from the static
    /// GetPaymentService overloads.
    /// </summary>
    public sealed class PaymentService
    {
        /// <summary>
        /// Last connection status seen. EamOnConnectionStatusChanged writes it, and
        /// GetConnectionStatus skips its probe when this reads Connected.
        /// </summary>
        public ConnectionStatus PedConnectionStatus { get; set; }

        /// <summary>
        /// Cached manager. Null means it has not been built yet or Clear has dropped it;
        /// GetEaManagement rebuilds it on demand.
        /// </summary>
        private IEAManagement eaManagement;
        /// <summary>
        /// Cached scanner service, subscribed to BarcodeRead when created. Clear unsubscribes it
        /// before dropping it.
        /// </summary>
        private IBarcodeReaderService barcodeScanner;
        /// <summary>
        /// Every manager that GetEaManagement creates gets a LogService over this repository.
        /// </summary>
        private ILogRepository logRepository = new LSRetail.Omni.Infrastructure.Data.SQLite.Logs.LogRepository();
        /// <summary>
        /// Replaced on each GetConnectionStatus probe. EamOnConnectionStatusChanged completes it
        /// once a Connected status arrives.
        /// </summary>
        private TaskCompletionSource<bool> connectionTaskCompletionSource;
        private static PaymentService paymentService;

        /// <summary>
        /// Used to start the IPIS activities and passed into IPIS response parsing. Each call to
        /// GetPaymentService(Context) overwrites it.
        /// </summary>
        private Context context;

        public delegate void BarcodeScannedEventHandler(string code, BarcodeType type);

        public event EventHandler<ConnectionStatus> OnConnectionChanged;
        public event BarcodeScannedEventHandler OnBarcodeScanned;
        public delegate void ProgressUpdateEventHandler(string message);
        public event ProgressUpdateEventHandler OnProgressUpdate;
        public event EventHandler<string> PairEvent;

        /// <summary>
        /// Returns the cached field without building it, so it stays null until GetEaManagement has
        /// run, and again after Clear.
        /// </summary>
        public IEAManagement EaManagement => eaManagement;

        private PaymentService()
        {
            PedConnectionStatus = ConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Creates the instance on the first call. Every call then replaces the stored context, so
        /// IPIS intents are started from the most recent caller's context.
        /// </summary>
        public static PaymentService GetPaymentService(Context context)
        {
            if (paymentService == null)
            {
                paymentService = new PaymentService();
            }
            paymentService.context = context;
            return paymentService;
        }

        /// <summary>
        /// Builds the manager if needed and tests whether its EFT device implements IPIS.
        /// </summary>
        public bool IsPIS()
        {
            var eaManagement = this.GetEaManagement();
            var device = eaManagement.GetEFT();
            return device is IPIS;
        }

        /// <summary>
        /// Leaves the stored context as it is, which is null if the Context overload has never been
        /// called.
        /// </summary>
        public static PaymentService GetPaymentService()
        {
            if (paymentService == null)
            {
                paymentService = new PaymentService();
                return paymentService;
            }

            return paymentService;
        }

        /// <summary>
        /// Returns null while no provider is selected; otherwise returns every setting the current
        /// manager's settings service holds.
        /// </summary>
        public List<Setting> GetPaymentProviderSettings()
        {
            var providerType = this.GetPaymentServiceProvider();
            if (providerType == ExternalAccessoryType.NotSpecified)
            {
                return null;
            }

            var eaManagement = this.GetEaManagement();
            var settingsService = eaManagement.GetSettingsService();
            return settingsService.GetAllSettings();
        }

        /// <summary>
        /// Reads the provider name saved under the settings key. If it is missing or does not parse
        /// as an enum name, the default is saved and returned. Saving goes through
        /// SetPaymentServiceProvider, so that path also runs Clear and drops the cached manager and
        /// scanner. For example, a stored value that does not parse with the default NotSpecified
        /// saves NotSpecified and returns it.
        /// </summary>
        public ExternalAccessoryType GetPaymentServiceProvider(ExternalAccessoryType defaultPaymentServiceProvider = ExternalAccessoryType.NotSpecified)
        {
            var selection = CrossSettings.Current.GetValueOrDefault("SelectedPaymentServiceProviderKey", string.Empty);
            if (string.IsNullOrEmpty(selection))
            {
                SetPaymentServiceProvider(defaultPaymentServiceProvider);
                return defaultPaymentServiceProvider;
            }

            if (!Enum.TryParse<ExternalAccessoryType>(selection, out ExternalAccessoryType type))
            {
                SetPaymentServiceProvider(defaultPaymentServiceProvider);
                type = defaultPaymentServiceProvider;
            }

            return type;
        }

        /// <summary>
        /// Returns null when no provider is selected, and callers that dereference the result need
        /// one to be set. The manager is created once for the "Android" platform and gets its log
        /// service at creation. Only Clear makes the next call build a new one.
        /// </summary>
        public IEAManagement GetEaManagement()
        {
            var type = this.GetPaymentServiceProvider();
            if (type == ExternalAccessoryType.NotSpecified)
            {
                return null;
            }

            if (this.eaManagement == null)
            {
                this.eaManagement = PluginFactory.GetPluginFactory().GetEAM(type, "Android");
                this.eaManagement.SetLogService(new LogService(this.logRepository));
            }

            return this.eaManagement;
        }

        /// <summary>
        /// Saves the enum name, then clears the cache so the next GetEaManagement builds a manager
        /// for the new type.
        /// </summary>
        public void SetPaymentServiceProvider(ExternalAccessoryType type)
        {
            CrossSettings.Current.AddOrUpdateValue("SelectedPaymentServiceProviderKey", Enum.GetName(typeof(ExternalAccessoryType), type));
            this.Clear();
        }

        /// <summary>
        /// Unsubscribing before dropping the scanner stops it from raising OnBarcodeScanned through
        /// this instance afterwards. The manager is only dereferenced here, not terminated.
        /// </summary>
        private void Clear()
        {
            this.eaManagement = null;

            if (this.barcodeScanner != null)
            {
                this.barcodeScanner.BarcodeRead -= this.BarcodeScannerOnBarcodeRead;
                this.barcodeScanner = null;
            }
        }

        /// <summary>
        /// Writes the value through the current manager's settings service, so a provider must be
        /// selected.
        /// </summary>
        public void SetPaymentProviderSetting(SettingType key, object value)
        {
            var eaManagement = this.GetEaManagement();
            var settingsService = eaManagement.GetSettingsService();
            settingsService.UpdateValue(key, value);
        }


        // Pair device
        public async Task<bool> PairDeviceAsync()
        {
            // Pairing is tried only when the manager implements both IPair and IPairOnTerminal;
            // otherwise the method returns false without trying. Any exception is logged and gives
            // false.
            var eaManager = this.GetEaManagement();
            var paired = false;
            if (eaManager is IPair)
            {
                if (eaManager is IPairOnTerminal pairingEaManagement)
                {
                    try
                    {
                        // Subscribed before the await so pairing codes raised while pairing runs
                        // reach PairEvent. The finally block detaches the handler so repeated
                        // calls do not stack subscriptions.
                        pairingEaManagement.PairingCodeCreated += this.OnPairingCodeCreated;
                        paired = await pairingEaManagement.PairDeviceAsync();
                    }
                    catch (Exception exception)
                    {
                        LogService.Log(LogLevel.Error, $"PaymentService.PairDeviceAsync() failed: \n {exception.Message}");
                    }
                    finally
                    {
                        pairingEaManagement.PairingCodeCreated -= this.OnPairingCodeCreated;
                    }
                }
            }

            return paired;
        }

        public async Task<bool> UnpairDeviceAsync()
        {
            // Same flow as PairDeviceAsync, including passing pairing codes to PairEvent while
            // unpairing runs.
            var eaManager = this.GetEaManagement();
            var unpaired = false;
            if (eaManager is IPair)
            {
                if (eaManager is IPairOnTerminal pairingEaManagement)
                {
                    try
                    {
                        pairingEaManagement.PairingCodeCreated += this.OnPairingCodeCreated;
                        unpaired = await pairingEaManagement.UnpairDeviceAsync();
                    }
                    catch (Exception exception)
                    {
                        LogService.Log(LogLevel.Error, $"PaymentService.UnpairDeviceAsync() failed: \n {exception.Message}");
                    }
                    finally
                    {
                        pairingEaManagement.PairingCodeCreated -= this.OnPairingCodeCreated;
                    }
                }
            }

            return unpaired;
        }

        /// <summary>
        /// Already Connected returns at once without touching the device. Otherwise this is a
        /// probe: it opens a connection, waits for a Connected notification, records the status,
        /// then tears the connection down. That leaves the service disconnected and its cache
        /// cleared.
        /// </summary>
        public async Task<ConnectionStatus> GetConnectionStatus()
        {
            // We are already connected
            if (PedConnectionStatus == ConnectionStatus.Connected)
            {
                return PedConnectionStatus;
            }

            // A fresh completion source each time, so a result left over from an earlier probe
            // cannot end this wait.
            connectionTaskCompletionSource = new TaskCompletionSource<bool>();

            await this.InitConnection();

            try
            {
                // Waits up to 5000 ms. Any exception from the wait is logged, not rethrown, and
                // the status is then read as it stands.
                await connectionTaskCompletionSource.Task.TimeoutAfter(5000);
            }
            catch (Exception e)
            {
                LogService.Log(LogLevel.Error, $"PaymentService.GetConnectionStatus() failed: \n {e.Message}");
            }

            // Taken before TerminateConnection, because that call forces the status to
            // Disconnected.
            var connectionStatus = this.PedConnectionStatus;

            await this.TerminateConnection();

            return connectionStatus;
        }

        private void OnPairingCodeCreated(string message)
        {
            PairEvent?.Invoke(this, message);
        }


        #region Connection

        // This method would normally be called on application start
        public void InitConnectionSync()
        {
            // AsyncContext.Run blocks the calling thread until InitConnection has finished and
            // runs its continuations on that thread.
            AsyncContext.Run(async () =>
            {
                await this.InitConnection();
            });
        }

        /// <summary>
        /// Does nothing when no provider is selected. Failures are logged, not thrown.
        /// </summary>
        public async Task InitConnection()
        {
            var eam = this.GetEaManagement();
            if (eam == null)
            {
                return;
            }
            try
            {
                // Subscribed before InitAsync so status changes raised during start-up are seen.
                eam.ConnectionStatusChanged += this.EamOnConnectionStatusChanged;
                await eam.InitAsync();
                var connectionStatus = await eam.GetConnectionStatusAsync();
                // The queried status goes through the same handler, so PedConnectionStatus and
                // listeners get it even when no change event fired.
                this.EamOnConnectionStatusChanged(connectionStatus);
            }
            catch (Exception exception)
            {
                LogService.Log(LogLevel.Error, $"PaymentService.InitConnection() failed: \n {exception.Message}");
            }
        }

        //This method would normally be called when application is terminated
        public void TerminateConnectionSync()
        {
            AsyncContext.Run(async () =>
            {
                await this.TerminateConnection();
            });
        }

        public async Task TerminateConnection()
        {
            // With no manager, the status is still forced to Disconnected and Clear still runs. If
            // TerminateAsync throws, the unsubscribe and the Disconnected notification are
            // skipped, but Clear still drops the cached manager.
            var eam = this.GetEaManagement();
            try
            {
                if (eam != null)
                {
                    await eam.TerminateAsync();
                    eam.ConnectionStatusChanged -= this.EamOnConnectionStatusChanged;
                }
                this.EamOnConnectionStatusChanged(ConnectionStatus.Disconnected);
            }
            catch (Exception exception)
            {
                LogService.Log(LogLevel.Error, $"PaymentService.TerminateConnection() failed: \n {exception.Message}");
            }

            this.Clear();
        }

        /// <summary>
        /// Updates the property, raises OnConnectionChanged, and completes the pending probe only
        /// on Connected. TrySetResult tolerates repeated Connected notifications; any other status
        /// leaves a probe waiting until its time runs out.
        /// </summary>
        private void EamOnConnectionStatusChanged(ConnectionStatus connectionStatus)
        {
            this.PedConnectionStatus = connectionStatus;
            this.OnConnectionChanged?.Invoke(this, connectionStatus);

            if (connectionTaskCompletionSource != null && this.PedConnectionStatus == ConnectionStatus.Connected)
            {
                this.connectionTaskCompletionSource.TrySetResult(true);
            }
        }

        #endregion

        #region BarcodeScanner
        /// <summary>
        /// Created only when the manager implements IBarcodeReader. Otherwise the method returns
        /// null and tries again on the next call. The read handler is attached once, when the
        /// scanner is created. Both GetEaManagement calls return the same cached manager.
        /// </summary>
        public IBarcodeReaderService GetBarcodeScanner()
        {
            if (this.barcodeScanner == null)
            {
                try
                {
                    if (this.GetEaManagement() is IBarcodeReader)
                    {
                        this.barcodeScanner = ((IBarcodeReader)this.GetEaManagement()).GetBarcodeReaderService();
                        this.barcodeScanner.BarcodeRead += this.BarcodeScannerOnBarcodeRead;
                    }
                    
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.GetBarcodeScanner() failed: \n {e.Message}");
                }
            }

            return this.barcodeScanner;
        }

        /// <summary>
        /// PowerOn runs on a thread-pool thread so the caller is not blocked. Returns true when
        /// there is no scanner at all, and false only when PowerOn throws.
        /// </summary>
        public async Task<bool> StartBarcodeScanner()
        {
            var scanner = this.GetBarcodeScanner();
            if (scanner != null)
            {
                try
                {
                    await Task.Run(() =>
                    {
                        scanner.PowerOn();
                    });
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.StartBarcodeScanner() failed: \n {e.Message}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it, and it returns before PowerOff has
        /// run. The scanner lookup also happens on the worker thread.
        /// </summary>
        public async void StopBarcodeScanner()
        {
            await Task.Run(() =>
            {
                var scanner = this.GetBarcodeScanner();
                scanner?.PowerOff();
            });
        }

        /// <summary>
        /// Passes scanner reads on to OnBarcodeScanned subscribers.
        /// </summary>
        private void BarcodeScannerOnBarcodeRead(string code, BarcodeType type)
        {
            OnBarcodeScanned?.Invoke(code, type);
        }
        #endregion

        #region Pax EFT
        /// <summary>
        /// Passes device progress text on to OnProgressUpdate. It is attached only while an IPED
        /// operation runs.
        /// </summary>
        private void ProgressUpdateReceived(string message)
        {
            OnProgressUpdate?.Invoke(message);
        }

        /// <summary>
        /// Blocks until the purchase finishes, using the static instance. For IPIS providers the
        /// result is null, because their answer comes back through an activity.
        /// </summary>
        public TransactionResponse PurchaseSync(string amountBreakdownJson, string clientId)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.PurchaseAsync(amountBreakdownJson, clientId);
            });

            return response;
        }

        public TransactionResponse PurchaseSync(AmountBreakdown amountBreakdown, string clientId)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.PurchaseAsync(amountBreakdown, clientId);
            });

            return response;
        }

        /// <summary>
        /// Deserializes the JSON into the app's AmountBreakdown with Newtonsoft and hands it to the
        /// typed overload.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(string amountBreakdownJson, string clientId)
        {
            var amountBreakdown = JsonConvert.DeserializeObject<AmountBreakdown>(amountBreakdownJson);
            return await PurchaseAsync(amountBreakdown, clientId);
        }

        /// <summary>
        /// An empty client id is replaced with a new GUID string, which becomes the request's
        /// TransactionId. The result is null for IPIS devices and for devices that are neither IPED
        /// nor IPIS.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(AmountBreakdown navAmountBreakdown, string clientId)
        {
            if (String.IsNullOrEmpty(clientId))
            {
                clientId = Guid.NewGuid().ToString();
            }

            TransactionResponse response = null;

            var amountBreakdown = this.ConvertToLSPayAmountBreakdown(navAmountBreakdown);

            var purchaseRequest = new PurchaseRequest { TransactionId = clientId, AmountBreakdown = amountBreakdown };

            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPed
            if (iEFT is IPED ped)
            {
                // The progress handler is attached only for this call. HandlePedPurchaseRequest
                // catches its own failures, so the detach that follows still runs.
                ped.ProgressUpdate += this.ProgressUpdateReceived;
                response = await this.HandlePedPurchaseRequest(ped, purchaseRequest);
                ped.ProgressUpdate -= this.ProgressUpdateReceived;
            }
            // Handle IPis
            else if (iEFT is IPIS pis)
            {
                this.HandlePisPurchaseRequest(pis, purchaseRequest);
            }

            return response;
        }

        /// <summary>
        /// A failure to start the session is logged, but the purchase is still tried. A failed
        /// purchase gives null, and ConnectionInterupted gets an extra log line. The session is
        /// finished whatever the purchase outcome, even when starting it failed.
        /// </summary>
        private async Task<TransactionResponse> HandlePedPurchaseRequest(IPED ped, PurchaseRequest purchaseRequest)
        {
            if (ped is ISession session)
            {
                try
                {
                    await session.StartSessionAsync("123456");
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.PurchaseAsync() - StartSessionAsync failed: \n {e.Message}");
                }
            }

            TransactionResponse transactionResponse;
            try
            {
                transactionResponse = await ped.PurchaseAsync(purchaseRequest);
            }
            catch (Exception exception)
            {
                if (exception is EAException eaException && eaException.ErrorCode == EAException.EAErrorCode.ConnectionInterupted)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.PurchaseAsync() - PurchaseAsync failed: \n ConnectionInterupted");
                }

                LogService.Log(LogLevel.Error, $"PaymentService.PurchaseAsync() - PurchaseAsync failed: \n {exception.Message}");
                transactionResponse = null;
            }

            if (ped is ISession session1)
            {
                try
                {
                    await session1.FinishSessionAsync();
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.PurchaseAsync() - FinishSessionAsync failed: \n {e.Message}");
                }
            }


            return transactionResponse;
        }

        /// <summary>
        /// The intent names this app's package and the response activity class, so the device's
        /// answer is delivered there. It is launched from the stored context.
        /// </summary>
        private void HandlePisPurchaseRequest(IPIS pis, PurchaseRequest purchaseRequest)
        {
            // Gets intent with setting from EAM for PurchaseInitiationService
            var intent = (Intent)pis.GetPurchaseInitiationService(purchaseRequest, Application.Context.PackageName,
                "DordaVia.AppShell.MelveDexPisResponseActivity");
            context.StartActivity(intent);
        }

        /// <summary>
        /// Called with the intent that reached the response activity. Returns null when the current
        /// EFT device is not IPIS.
        /// </summary>
        public TransactionResponse GetPisTransactionResponse(Intent intent)
        {
            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPis
            if (iEFT is IPIS pis)
            {
                //Gets response from EAM after PIS request has been executed
                return pis.ProcessResponse(new AndroidResponse { Context = context, Intent = intent });
            }

            return null;
        }

        /// <summary>
        /// Blocking wrapper over the JSON VoidAsync, run on the static instance.
        /// </summary>
        public TransactionResponse VoidSync(string amountBreakdownJson, int tenderType, string clientId, string eftTransactionId)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.VoidAsync(amountBreakdownJson, tenderType, clientId, eftTransactionId);
            });
            return response;
        }

        public TransactionResponse VoidSync(AmountBreakdown navAmountBreakdown, int tenderType, string clientId, string eftTransactionId)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.VoidAsync(navAmountBreakdown, tenderType, clientId, eftTransactionId);
            });
            return response;
        }

        public async Task<TransactionResponse> VoidAsync(string amountBreakdownJson, int tenderType, string clientId, string eftTransactionId)
        {
            var amountBreakdown = JsonConvert.DeserializeObject<AmountBreakdown>(amountBreakdownJson);
            return await VoidAsync(amountBreakdown, tenderType, clientId, eftTransactionId);
        }

        /// <summary>
        /// tenderType is cast straight to TenderType, so its number must match one of the enum's
        /// values. A C# cast accepts any int. The original EFT transaction id tells the device
        /// which payment to void.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(AmountBreakdown navAmountBreakdown, int tenderType, string clientId, string eftTransactionId)
        {
            var amountBreakdown = this.ConvertToLSPayAmountBreakdown(navAmountBreakdown);

            var voidRequest = new VoidRequest { TransactionId = String.IsNullOrEmpty(clientId) ? Guid.NewGuid().ToString() : clientId };
            voidRequest.OriginalIds.EFTTransactionId = eftTransactionId;
            voidRequest.TenderType = (TenderType)tenderType;
            voidRequest.AmountBreakdown = amountBreakdown;

            TransactionResponse response = null;

            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPed
            if (iEFT is IPED ped)
            {
                ped.ProgressUpdate += this.ProgressUpdateReceived;
                response = await this.HandlePedVoidRequest(ped, voidRequest);
                ped.ProgressUpdate -= this.ProgressUpdateReceived;
            }
            // Handle IPis
            else if (iEFT is IPIS pis)
            {
                this.HandlePisVoidRequest(pis, voidRequest);
            }

            return response;
        }

        /// <summary>
        /// The session is started with a fresh GUID. As with purchase, a failure to start is logged
        /// and the void is still tried, and the finish is always attempted.
        /// </summary>
        private async Task<TransactionResponse> HandlePedVoidRequest(IPED ped, VoidRequest voidRequest)
        {
            if (ped is ISession session)
            {
                try
                {
                    await session.StartSessionAsync(Guid.NewGuid().ToString());
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.VoidAsync() - StartSessionAsync failed: \n {e.Message}");
                }
            }

            TransactionResponse transactionResponse;
            try
            {
                transactionResponse = await ped.VoidAsync(voidRequest);
            }
            catch (Exception exception)
            {
                if (exception is EAException eaException && eaException.ErrorCode == EAException.EAErrorCode.ConnectionInterupted)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.VoidAsync() - VoidAsync failed: \n ConnectionInterupted");
                }

                LogService.Log(LogLevel.Error, $"PaymentService.VoidAsync() - VoidAsync failed: \n {exception.Message}");
                transactionResponse = null;
            }
            
            if (ped is ISession session1)
            {
                try
                {
                    await session1.FinishSessionAsync();
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.VoidAsync() - FinishSessionAsync failed: \n {e.Message}");
                }
            }

            return transactionResponse;
        }

        /// <summary>
        /// Same intent pattern as purchase, using the device's void initiation service.
        /// </summary>
        private void HandlePisVoidRequest(IPIS pis, VoidRequest voidRequest)
        {
            // Gets intent with setting from EAM for VoidInitiationService
            var intent = (Intent)pis.GetVoidInitiationService(voidRequest, Application.Context.PackageName, "DordaVia.AppShell.MelveDexPisResponseActivity");
            context.StartActivity(intent);
        }

        /// <summary>
        /// Refunds take no client id; RefundAsync always generates a new GUID as the transaction
        /// id.
        /// </summary>
        public TransactionResponse RefundSync(string amountBreakdownJson)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.RefundAsync(amountBreakdownJson);
            });

            return response;
        }

        public TransactionResponse RefundSync(AmountBreakdown navAmountBreakdown)
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.RefundAsync(navAmountBreakdown);
            });

            return response;
        }

        public async Task<TransactionResponse> RefundAsync(string amountBreakdownJson)
        {
            var amountBreakdown = JsonConvert.DeserializeObject<AmountBreakdown>(amountBreakdownJson);
            return await RefundAsync(amountBreakdown);
        }

        /// <summary>
        /// Same IPED/IPIS branching as PurchaseAsync; IPIS returns null while its activity runs.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(AmountBreakdown navAmountBreakdown)
        {
            var amountBreakdown = this.ConvertToLSPayAmountBreakdown(navAmountBreakdown);

            var refundRequest = new RefundRequest { AmountBreakdown = amountBreakdown, TransactionId = Guid.NewGuid().ToString() };
            TransactionResponse response = null;

            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPED
            if (iEFT is IPED ped)
            {
                ped.ProgressUpdate += this.ProgressUpdateReceived;
                response = await this.HandlePedRefundRequest(ped, refundRequest);
                ped.ProgressUpdate -= this.ProgressUpdateReceived;
            }
            // Handle IPis
            else if (iEFT is IPIS pis)
            {
                this.HandlePisRefundRequest(pis, refundRequest);
            }

            return response;
        }

        /// <summary>
        /// Unlike purchase and void, a failure to start the session returns null at once. Neither
        /// the refund nor FinishSessionAsync is tried then.
        /// </summary>
        private async Task<TransactionResponse> HandlePedRefundRequest(IPED ped, RefundRequest refundRequest)
        {
            if (ped is ISession session)
            {
                try
                {
                    await session.StartSessionAsync("123456");
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.RefundAsync() - StartSessionAsync failed: \n {e.Message}");
                    return null;
                }
            }

            TransactionResponse transactionResponse;
            try
            {
                transactionResponse = await ped.RefundAsync(refundRequest);
            }
            catch (Exception exception)
            {
                if (exception is EAException eaException && eaException.ErrorCode == EAException.EAErrorCode.ConnectionInterupted)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.RefundAsync() - RefundAsync failed: \n ConnectionInterupted");
                }

                LogService.Log(LogLevel.Error, $"PaymentService.RefundAsync() - RefundAsync failed: \n {exception.Message}");
                transactionResponse = null;
            }
            
            if (ped is ISession session1)
            {
                try
                {
                    await session1.FinishSessionAsync();
                }
                catch (Exception e)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.RefundAsync() - FinishSessionAsync failed: \n {e.Message}");
                }
            }

            return transactionResponse;
        }

        /// <summary>
        /// Same intent pattern, using the device's refund initiation service.
        /// </summary>
        private void HandlePisRefundRequest(IPIS pis, RefundRequest refundRequest)
        {
            // Gets intent with setting from EAM for RefundInitiationService
            var intent = (Intent)pis.GetRefundInitiationService(refundRequest, Application.Context.PackageName, "DordaVia.AppShell.MelveDexPisResponseActivity");
            context.StartActivity(intent);
        }

        /// <summary>
        /// Blocking wrapper over GetLastTransactionAsync, run on the static instance.
        /// </summary>
        public TransactionResponse GetLastTransactionSync()
        {
            TransactionResponse response = null;
            AsyncContext.Run(async () =>
            {
                response = await PaymentService.paymentService.GetLastTransactionAsync();
            });

            return response;
        }

        /// <summary>
        /// There is no finally block, so the early return on a failed session start detaches the
        /// progress handler itself. If the device does not implement IGetTransaction, the response
        /// stays null. The session is still finished and null is returned.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            TransactionResponse response = null;
            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPED
            if (iEFT is IPED ped)
            {
                ped.ProgressUpdate += this.ProgressUpdateReceived;

                if (ped is ISession session)
                {
                    try
                    {
                        await session.StartSessionAsync("123456");
                    }
                    catch (Exception e)
                    {
                        LogService.Log(LogLevel.Error, $"PaymentService.GetLastTransactionAsync() - StartSessionAsync failed: \n {e.Message}");
                        ped.ProgressUpdate -= this.ProgressUpdateReceived;
                        return null;
                    }
                }

                try
                {
                    if (ped is IGetTransaction transactionService)
                    {
                        response = await transactionService.GetTransactionAsync(new TransactionIdentification { EFTTransactionId = "" });
                    }
                }
                catch (Exception exception)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.GetLastTransactionAsync() - GetTransactionAsync failed: \n {exception.Message}");
                }

                if (ped is ISession session1)
                {
                    try
                    {
                        await session1.FinishSessionAsync();
                    }
                    catch (Exception e)
                    {
                        LogService.Log(LogLevel.Error, $"PaymentService.GetLastTransactionAsync() - FinishSessionAsync failed: \n {e.Message}");
                    }
                }

                ped.ProgressUpdate -= this.ProgressUpdateReceived;
            }
            // Handle IPIS
            else if (iEFT is IPIS pis)
            {
                this.HandlePisGetLastTransaction(pis);
            }

            return response;
        }

        /// <summary>
        /// Asks the IPIS device for a last-transaction intent that reports back to the same
        /// response activity.
        /// </summary>
        private void HandlePisGetLastTransaction(IPIS pis)
        {
            // Gets intent with setting from EAM for the last transaction
            var intent = (Intent)pis.GetLastTransaction(Application.Context.PackageName, "DordaVia.AppShell.MelveDexPisResponseActivity");
            context.StartActivity(intent);
        }

        public void CancelSync()
        {
            AsyncContext.Run(async () =>
            {
                await CancelAsync();
            });
        }

        /// <summary>
        /// Only IPED devices are cancelled. For IPIS devices, and when no device matches, this does
        /// nothing.
        /// </summary>
        public async Task CancelAsync()
        {
            var eaManagement = this.GetEaManagement();
            var iEFT = eaManagement.GetEFT();

            // Handle IPED
            if (iEFT is IPED ped)
            {
                ped.ProgressUpdate += this.ProgressUpdateReceived;

                await this.HandlePedCancelRequest(ped);
                ped.ProgressUpdate -= this.ProgressUpdateReceived;
            }
        }

        /// <summary>
        /// Runs only when the device implements ICancel, and opens no session. Errors are logged,
        /// not thrown.
        /// </summary>
        private async Task HandlePedCancelRequest(IPED ped)
        {
            if (ped is ICancel cancelService)
            {
                // cancel may not work if EFT payment is already in process.
                try
                {
                    await cancelService.CancelAsync();
                }
                catch (Exception exception)
                {
                    LogService.Log(LogLevel.Error, $"PaymentService.CancelAsync() - CancelAsync failed: \n {exception.Message}");
                }
            }
        }

        /// <summary>
        /// Copies the six amount fields one to one. A null argument, such as the result of
        /// deserializing the JSON "null", throws NullReferenceException here.
        /// </summary>
        private LSPay.Domain.EFT.AmountBreakdown ConvertToLSPayAmountBreakdown(AmountBreakdown amountBreakDown)
        {

            return new LSPay.Domain.EFT.AmountBreakdown
            {
                TotalAmount = amountBreakDown.TotalAmount,
                TaxAmount = amountBreakDown.TaxAmount,
                CashbackAmount = amountBreakDown.CashbackAmount,
                SurchargeAmount = amountBreakDown.SurchargeAmount,
                TipAmount = amountBreakDown.TipAmount,
                CurrencyCode = amountBreakDown.CurrencyCode
            };
        }

        /// <summary>
        /// Returns null for a null response. CardDetails, Ids and AmountBreakdown are read without
        /// null checks, so they must be present, while missing receipts become empty dictionaries.
        /// Result holds the numeric value of ResultCode and ResultCode holds its enum name. Fields
        /// the response does not carry are set to "". TransactionTime is the local time of
        /// conversion, not of the transaction.
        /// </summary>
        public EFTResponse ConvertResponse(TransactionResponse response)
        {
            if (response == null) return null;

            return new EFTResponse
            {
                AuthorizationStatus = response.AuthorizationStatus,
                Message = response.EftMessage,
                Result = (int)response.ResultCode,
                TenderType = response.TenderType,
                CardNumber = response.CardDetails.CardNumber,
                CardTypeName = response.CardDetails.CardIssuer,
                CardType = "",
                MerchantId = "",
                BatchNo = "",
                TransactionId = response.Ids.EFTTransactionId,
                TransactionTime = DateTime.Now,
                ClientId = response.Ids.TransactionId,
                CustomerReceipt = this.GetReceipt(response.CustomerReceipt?.Lines),
                MerchantReceipt = this.GetReceipt(response.MerchantReceipt?.Lines),
                ResultCode = response.ResultCode.ToString(),
                AuthorizationCode = "",
                AmountBreakdown = new AmountBreakdown
                {
                    TotalAmount = response.AmountBreakdown.TotalAmount,
                    TaxAmount = response.AmountBreakdown.TaxAmount,
                    CashbackAmount = response.AmountBreakdown.CashbackAmount,
                    SurchargeAmount = response.AmountBreakdown.SurchargeAmount,
                    TipAmount = response.AmountBreakdown.TipAmount,
                    CurrencyCode = response.AmountBreakdown.CurrencyCode
                }
            };

        }
        
        /// <summary>
        /// Numbers receipt lines from 1 in list order; three lines give keys 1, 2 and 3. A null
        /// list gives an empty dictionary, not null.
        /// </summary>
        private Dictionary<int, string> GetReceipt(List<ReceiptLine> receiptLines)
        {
            Dictionary<int, string> dictionary = new Dictionary<int, string>();

            if (receiptLines == null) return dictionary;

            var lineNumber = 1;
            foreach (var receiptLine in receiptLines)
            {
                dictionary.Add(lineNumber, receiptLine.Line);
                lineNumber++;
            }

            return dictionary;
        }
        #endregion
    }
}
