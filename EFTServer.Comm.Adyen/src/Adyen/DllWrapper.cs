using Adyen;
namespace Adyen {
    /// <summary>
    /// COM interface for a transaction's final result. The Guid and DispId values have to match the
    /// library's type library; if they are changed, the COM calls bind to the wrong members or
    /// fail.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("251E8299-0131-4C89-B58D-C638CF7D61B1")]
    public interface FinalResponse {
        
        /// <summary>
        /// Returns the response header as a COM interface, marshalled as an interface pointer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        ResponseHdr GetResponseHeader();
        
        /// <summary>
        /// Both outputs come back as VARIANTs through ref object. The caller has to check or cast
        /// each one, because its runtime type is set by the library.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        void GetFinalResult([global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object AuthCode, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object refusalReason);
    }
}

namespace Adyen {
    /// <summary>
    /// Data structure used to provide PSP reference number and response to a previous transaction that is requested to be 
    /// refunded, or voided.
    /// 
    /// This object holds the information you as merchant need to keep from a previous transaction, for later use with refund.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("3A8B0E68-9EAF-4CE0-8C51-1508CC628302")]
    public interface CancelOrRefundReference {
        
        /// <summary>
        /// Retrieves the PSP reference number of the previous transaction that has to be refunded or voided.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetPSPReference();
        
        /// <summary>
        /// Retrieves the response from the previous transaction.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetResponse();
    }
}

namespace Adyen {
    /// <summary>
    /// Data structure containing additional (merchant) data to be used in the POS processor. Items are stored as pairs of key-value.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("21CAD34D-8A62-41A9-8EBA-3FB650CE4728")]
    public interface AdditionalData {
        
        /// <summary>
        /// Gets the value in the additional data corresponding to the pair key-value in the item id position
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        void GetData([global::System.Runtime.InteropServices.InAttribute()] int id, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object key, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object value);
        
        /// <summary>
        /// Sets an item to the provided id.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        void SetData([global::System.Runtime.InteropServices.InAttribute()] int id, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object key, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object value);
        
        /// <summary>
        /// Gets the amount of items in the data
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        int Count();
    }
}

namespace Adyen {
    /// <summary>
    /// Interface describing what the registered application supports. Each count method gives the
    /// number of items that the matching get-by-id method returns. The id range is set by the
    /// library and is not checked here.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImportAttribute()]
    [global::System.Runtime.InteropServices.GuidAttribute("B1080D9B-A097-4AAE-BF35-F9C0704FC11B")]
    public interface AppInfo {
        
        /// <summary>
        /// Retrieves the number of supported currencies.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(1)]
        int GetCurrencyCount();
        
        /// <summary>
        /// Returns the identifier of the supported currency.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetCurrency([global::System.Runtime.InteropServices.InAttribute()] int currencyID);
        
        /// <summary>
        /// Retrieves the number of supported payment methods.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(3)]
        int GetPaymentMethodCount();
        
        /// <summary>
        /// Returns the identifier and name of the supported payment method by ID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(4)]
        void GetPaymentMethod([global::System.Runtime.InteropServices.InAttribute()] int methodID, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object aid, [global::System.Runtime.InteropServices.InAttribute()] [global::System.Runtime.InteropServices.OutAttribute()] [global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.Struct)] ref object name);
        
        /// <summary>
        /// Retrieves the number of supported customers (merchant accounts).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(5)]
        int GetMerchantCount();
        
        /// <summary>
        /// Retrieves the name of the supported customer (merchant account).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(6)]
        [return: global::System.Runtime.InteropServices.MarshalAsAttribute(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetMerchantName([global::System.Runtime.InteropServices.InAttribute()] int merchantID);
        
        /// <summary>
        /// Retrieves whether the application is registered for offline usage or not.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [global::System.Runtime.InteropServices.DispIdAttribute(7)]
        int GetRegisteredForOfflineUsage();
    }
}
