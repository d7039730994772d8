/*
 * Wraps one registered PedDevice and subscribes device-wide events on the PosHelper it is given.
 * Each request method passes PosHelper.Request four things. The first is a lambda that starts the
 * library call. The second subscribes a handler to the matching callback event and returns an
 * action that removes it. The third turns the library result into a wrapper object, and the fourth
 * is the caller's callback. Only CreateTransaction leaves state behind, by storing its result as
 * CurrentTransaction.
 */
using System;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    /// <summary>
    /// Construction and the callback forms of the device requests that the task methods wrap.
    /// </summary>
    public partial class AdyenPosDevice
    {
        /// <summary>
        /// AdyenPosLibrary passes its own _posHelper, so every device registered through one
        /// library shares a helper. Each device adds its own handlers to that helper's events.
        /// </summary>
        public AdyenPosDevice(PedDevice deviceObj, PosHelper posHelper)
        {
            _deviceObj = deviceObj;
            _posHelper = posHelper;
            posHelper.PedStateChange += PedStateChange;
            posHelper.TenderPrintReceipt += TenderPrintReceiptCallback;
        }

        /// <summary>
        /// The new transaction becomes CurrentTransaction.
        /// </summary>
        private void CreateTransaction(TransactionParams p, Action<AdyenPosTransaction, AdyenException> callback)
        {
            // Without AdditionalData, CreateTender receives null rather than an empty data object.
            var additionalData = p.AdditionalData != null ? CreateAdditionalDataObj().SetData(p.AdditionalData) : null;
            _posHelper.Request<Tender, AdyenPosTransaction>(() => _deviceObj.CreateTender(p.MerchantAccount, p.AmountValue, p.AmountCurrency, p.TransactionType.GetTransactionType(), p.MerchantReference, p.OrderRef,
                    CreateTenderOptionObj().SetTenderOption(p.Options), p.ShopperReference, p.ShopperEmail, p.RecurringContract, p.RecurringContractDetail, additionalData),
                answer =>
                {
                    // The handler adapts the library's delegate type to the five-argument answer.
                    // It is kept in a local so the returned action removes this same instance,
                    // since a fresh lambda would match no subscription.
                    comFeedback_CreateTenderCBEventHandler handler = (tender, lib, ped, psp, message) => answer(tender, lib, ped, psp, message);
                    _posHelper.CreateTenderCB += handler;
                    return () => _posHelper.CreateTenderCB -= handler;
                },
                (tender, message) => CurrentTransaction = new AdyenPosTransaction(tender, _posHelper), callback);
        }

        /// <summary>
        /// The wrapped tender is returned but not stored as CurrentTransaction.
        /// </summary>
        private void GiftCardLoad(GiftcardParams p, Action<AdyenPosTransaction, AdyenException> callback)
        {
            _posHelper.Request<Tender, AdyenPosTransaction>(() => _deviceObj.GiftCardLoad(p.MerchantAccount, p.AmountValue, p.AmountCurrency, p.Reference, p.CardType, p.CardNumber, p.ExpiryMonth, p.ExpiryYear,
                    p.CardMask, p.CardMaskMin, p.CardMaskMax, CreateTenderOptionObj().SetTenderOption(p.Options)),
                answer =>
                {
                    comFeedback_GiftCardLoadCBEventHandler handler = (tender, lib, ped, psp, message) => answer(tender, lib, ped, psp, message);
                    _posHelper.GiftCardLoadCB += handler;
                    return () => _posHelper.GiftCardLoadCB -= handler;
                },
                (tender, message) => new AdyenPosTransaction(tender, _posHelper), callback);
        }

        /// <summary>
        /// Same shape as GiftCardLoad: same parameters and result type, with its own library call
        /// and callback event.
        /// </summary>
        private void GiftCardBalanceInquiry(GiftcardParams p, Action<AdyenPosTransaction, AdyenException> callback)
        {
            _posHelper.Request<Tender, AdyenPosTransaction>(() => _deviceObj.GiftCardBalanceInquiry(p.MerchantAccount, p.AmountValue, p.AmountCurrency, p.Reference, p.CardType, p.CardNumber, p.ExpiryMonth, p.ExpiryYear,
                    p.CardMask, p.CardMaskMin, p.CardMaskMax, CreateTenderOptionObj().SetTenderOption(p.Options)),
                answer =>
                {
                    comFeedback_GiftCardBalanceInquiryCBEventHandler handler = (tender, lib, ped, psp, message) => answer(tender, lib, ped, psp, message);
                    _posHelper.GiftCardBalanceInquiryCB += handler;
                    return () => _posHelper.GiftCardBalanceInquiryCB -= handler;
                },
                (tender, message) => new AdyenPosTransaction(tender, _posHelper), callback);
        }

        /// <summary>
        /// The report uses the TxStoreReport callback and wraps its result in AdyenStoreReport
        /// instead of a transaction.
        /// </summary>
        private void GetTxStoreReport(string tenderReference, int maxTransaction, Action<AdyenStoreReport, AdyenException> callback)
        {
            _posHelper.Request<TxStoreReport, AdyenStoreReport>(() => _deviceObj.GetTxStoreReport(tenderReference, maxTransaction),
                answer =>
                {
                    comFeedback_TxStoreReportCBEventHandler handler = (report, lib, ped, psp, message) => answer(report, lib, ped, psp, message);
                    _posHelper.TxStoreReportCB += handler;
                    return () => _posHelper.TxStoreReportCB -= handler;
                },
                (report, message) => new AdyenStoreReport(report, _posHelper), callback);
        }
    }
}
