/*
 * Creates the POS library object and a single PosHelper that every library request and every
 * registered device uses. Each request passes PosHelper.Request a starter lambda, an On… method
 * and a converter. The On… method subscribes to the matching callback event and returns the action
 * that unsubscribes. Both device registrations share OnRegisterPed, and both cancel-or-refund
 * forms share OnCancelOrRefund and ToResponse.
 */
using System;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    /// <summary>
    /// Construction and the callback forms of the library requests that the task methods wrap.
    /// </summary>
    public partial class AdyenPosLibrary
    {
        public AdyenPosLibrary()
        {
            _pos = new POS();
            // The helper wraps _pos and is passed on to each AdyenPosDevice, so device requests go
            // through the same object.
            _posHelper = new PosHelper(_pos);
            _posHelper.PedStateChange += PedStateChange;
            _posHelper.LibraryLog += LibraryLog;
        }

        private void RegisterApp(string merchantAccount, string username, string password, string applicationId, Action<AdyenPosApp, AdyenException> callback)
        {
            _posHelper.Request<AppInfo, AdyenPosApp>(() => _pos.RegisterApp(merchantAccount, username, password, applicationId), OnRegisterApp, (appInfo, message) => new AdyenPosApp(appInfo), callback);
        }

        private void RegisterDevice(string deviceAddress, string device, Action<AdyenPosDevice, AdyenException> callback)
        {
            // A successful registration wraps the PedDevice with the shared helper; that
            // constructor subscribes the device to the helper's events.
            _posHelper.Request<PedDevice, AdyenPosDevice>(() => _pos.RegisterPed(deviceAddress, device), OnRegisterPed, (ped, message) => new AdyenPosDevice(ped, _posHelper), callback);
        }

        private void RegisterDeviceWithStore(string deviceAddress, string device, string store, Action<AdyenPosDevice, AdyenException> callback)
        {
            // Differs from RegisterDevice only in the store passed to the library.
            _posHelper.Request<PedDevice, AdyenPosDevice>(() => _pos.RegisterPedWithStore(deviceAddress, device, store), OnRegisterPed, (ped, message) => new AdyenPosDevice(ped, _posHelper), callback);
        }

        private void CancelOrRefundPspReference(string merchantAccount, string pspReference, string reference, Action<CancelOrRefundResponse, AdyenException> callback)
        {
            _posHelper.Request<CancelOrRefundReference, CancelOrRefundResponse>(() => _pos.CancelOrRefundPspReference(merchantAccount, pspReference, reference), OnCancelOrRefund, ToResponse, callback);
        }

        private void CancelOrRefundTenderReference(string uniqueTerminalId, string tenderReference, string reference, string merchantAccount, Action<CancelOrRefundResponse, AdyenException> callback)
        {
            _posHelper.Request<CancelOrRefundReference, CancelOrRefundResponse>(() => _pos.CancelOrRefundTenderReference(uniqueTerminalId, tenderReference, reference, merchantAccount), OnCancelOrRefund, ToResponse, callback);
        }

        /// <summary>
        /// Combines the PSP reference and response from the library object with the message, the
        /// last argument of the callback.
        /// </summary>
        private static CancelOrRefundResponse ToResponse(CancelOrRefundReference reference, string message)
        {
            return new CancelOrRefundResponse(reference.GetPSPReference(), reference.GetResponse(), message);
        }

        /// <summary>
        /// The handler sits in a local so the returned action can remove exactly that delegate.
        /// </summary>
        private Action OnRegisterApp(Action<AppInfo, int, int, int, string> answer)
        {
            comFeedback_RegisterAppCBEventHandler handler = (appInfo, lib, ped, psp, message) => answer(appInfo, lib, ped, psp, message);
            _posHelper.RegisterAppCB += handler;
            return () => _posHelper.RegisterAppCB -= handler;
        }

        /// <summary>
        /// Serves both RegisterPed and RegisterPedWithStore, which answer on the same callback
        /// event.
        /// </summary>
        private Action OnRegisterPed(Action<PedDevice, int, int, int, string> answer)
        {
            comFeedback_RegisterPedCBEventHandler handler = (device, lib, ped, psp, message) => answer(device, lib, ped, psp, message);
            _posHelper.RegisterPedCB += handler;
            return () => _posHelper.RegisterPedCB -= handler;
        }

        /// <summary>
        /// Shared by the PSP-reference and tender-reference forms, which answer on the same
        /// callback event.
        /// </summary>
        private Action OnCancelOrRefund(Action<CancelOrRefundReference, int, int, int, string> answer)
        {
            comFeedback_CancelOrRefundCBEventHandler handler = (reference, lib, ped, psp, message) => answer(reference, lib, ped, psp, message);
            _posHelper.CancelOrRefundCB += handler;
            return () => _posHelper.CancelOrRefundCB -= handler;
        }
    }
}
