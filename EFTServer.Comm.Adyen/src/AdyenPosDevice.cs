/*
 * Wraps one payment terminal (PED) object from the library. Its properties query the device on
 * every read, and the async operations hand a same-named overload and its arguments to
 * Taskhelper.CallbackToTask and return the Task it gives back. Two handlers turn library callbacks
 * into events: state strings become PEDStates values for OnStateChanged, and receipt print
 * requests become AdyenPosReceipts for OnPrintReceipt. The remaining calls forward to the device
 * and return its int result codes unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Adyen;


namespace EFTServer.Comm.Adyen
{
    public partial class AdyenPosDevice
    {
        private readonly PedDevice _deviceObj;
        private readonly PosHelper _posHelper;
        public AdyenPosTransaction CurrentTransaction;

        public event Action<PEDStates> OnStateChanged;
        public event Action<AdyenPosReceipts> OnPrintReceipt;

        private void TenderPrintReceiptCallback(PedDevice pedobj, Tender tenderObj, Receipts receiptsobj)
        {
            // The event is copied to a local before the null check, so a subscriber removed in
            // between cannot lead to invoking null. Unlike PedStateChange, this handler does not
            // filter by device or tender.
            var actOnPrintReceipt = this.OnPrintReceipt;
            if (actOnPrintReceipt is null) return;

            actOnPrintReceipt(new AdyenPosReceipts(receiptsobj));
        }

        private void PedStateChange(PedDevice pedObj,  ref string pedState)
        {
            var action = OnStateChanged;
            // Callbacks for any other device object, compared by reference, are dropped, as are
            // all callbacks when nobody subscribes.
            if (!ReferenceEquals(pedObj, _deviceObj) || action == null) return;
            var state = PEDStates.None;

            try
            {
                // A null state reports Reserved. Enum.Parse here is case-sensitive, and a string
                // that names no PEDStates member throws; the catch then leaves None, and the event
                // still fires with it.
                state = pedState != null ? (PEDStates)Enum.Parse(typeof(PEDStates), pedState) : PEDStates.Reserved;
            }
            catch
            {
                //do nothing
            }

            action(state);
        }

        public Task<AdyenPosTransaction> GiftCardBalanceInquiry(GiftcardParams giftcardLoadParams)
        {
            return Taskhelper.CallbackToTask<AdyenPosTransaction, GiftcardParams>(GiftCardBalanceInquiry, giftcardLoadParams);
        }

        public Task<AdyenPosTransaction> GiftCardLoad(GiftcardParams giftcardLoadParams)
        {
            return Taskhelper.CallbackToTask<AdyenPosTransaction, GiftcardParams>(GiftCardLoad, giftcardLoadParams);
        }

        public string DeviceState => _deviceObj.GetDeviceState();
        public int UniquePEDreference => _deviceObj.GetUniquePEDreference();
        public int BatteryPercentage => _deviceObj.GetBatteryPercentage();
        /// <summary>
        /// Builds a new dictionary from the terminal's additional data on every read.
        /// </summary>
        public Dictionary<string, string> TerminalAdditionalData => (_deviceObj.GetTerminalAdditionalData()).ToDictionary();
        public int Timestamp => _deviceObj.GetTimestamp();
        public string DeviceAddress => _deviceObj.GetDeviceAddress();
        public string DeviceName => _deviceObj.GetDeviceName();
        public TerminalInfoClass TerminalInfo
        {
            get
            {
                // The library fills each value through ref and each is turned into a string; a new
                // TerminalInfoClass is built on every read.
                object id = null, brand = null, type = null, snr = null, hw = null, os = null, api = null;
                _deviceObj.GetTerminalInfo(ref id, ref brand, ref type, ref snr, ref hw, ref os, ref api);
                return new TerminalInfoClass
                {
                    Id = id.ToString(),
                    Brand = brand.ToString(),
                    Type = type.ToString(),
                    Snr = snr.ToString(),
                    Hw = hw.ToString(),
                    OS = os.ToString(),
                    Api = api.ToString()
                };
            }
        }

        public class TerminalInfoClass
        {
            public string Id { get; set; }
            public string Brand { get; set; }
            public string Type { get; set; }
            public string Snr { get; set; }
            public string Hw { get; set; }
            public string OS { get; set; }
            public string Api { get; set; }
        }

        public int GetTransactionState(object tenderRef)
        {
            // tenderRef is passed by ref from this method's own parameter, so any value the
            // library writes back never reaches the caller.
            return _deviceObj.GetTenderState(ref tenderRef);
        }

        public Task<AdyenPosTransaction> CreateTransaction(TransactionParams transactionParams)
        {
            return Taskhelper.CallbackToTask<AdyenPosTransaction, TransactionParams>(CreateTransaction, transactionParams);
        }


        private TenderOption CreateTenderOptionObj()
        {
            return _deviceObj.CreateTenderOptionObj();
        }

        private AdditionalData CreateAdditionalDataObj()
        {
            return _deviceObj.CreateAdditionalDataObj();
        }

        public int RefreshPED(int retries)
        {
            return _deviceObj.RefreshPED(retries);
        }

        public int ShowScreen(string merchantAccount, string screenName, string formatB64XML)
        {
            return _deviceObj.ShowScreen(merchantAccount, screenName, formatB64XML);
        }

        public Task<AdyenStoreReport> GetTxStoreReport(string tenderReference, int maxTransaction)
        {
            return Taskhelper.CallbackToTask<AdyenStoreReport, string, int>(GetTxStoreReport, tenderReference, maxTransaction);
        }

        public int CreateSpecialTender(string merchantAccount, int amountValue, string amountCurrency, string transactionType, string paymentMethodType, string merchantRef, int handleReceipt)
        {
            // The request is built first and then submitted, and the int from CreateSpecialTender
            // is returned as the result.
            var req = _deviceObj.CreateSpecialTenderRequest(merchantAccount, amountValue, amountCurrency, transactionType, paymentMethodType, merchantRef, handleReceipt);
            return _deviceObj.CreateSpecialTender(req);
        }
    }
}
