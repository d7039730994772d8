/*
 * Lists the states a tender can report as named constants, none with an explicit value.
 */
namespace EFTServer.Comm.Adyen
{
    public enum TenderState
    {
        /// <summary>
        /// With no explicit values, members count up from 0 in declaration order, so
        /// CARD_METHOD_SELECTED is 0 and is the default of an unset TenderState; inserting or
        /// reordering members shifts every later value.
        /// </summary>
        CARD_METHOD_SELECTED,
        ACKNOWLEDGED,
        ADDITIONAL_DATA_AVAILABLE,
        APPLICATION_SELECTED,
        APPROVED,
        ASK_DCC,
        ASK_GRATUITY,
        ASK_SIGNATURE,
        BALANCE_QUERY_ACQUIRED,
        BALANCE_QUERY_COMPLETED,
        BALANCE_QUERY_STARTED,
        CANCELLED,
        CARD_DETAILS_PROVIDED,
        CARD_INSERTED,
        CARD_SWIPED,
        CHECK_SIGNATURE,
        DCC_ACCEPTED,
        DCC_REJECTED,
        DECLINED,
        ERROR,
        GRATUITY_ENTERED,
        INITIAL,
        LOAD_COMPLETED,
        LOAD_STARTED,
        PIN_DIGIT_ENTERED,
        PIN_ENTERED,
        PRINT_RECEIPT,
        PROCESSING_TENDER,
        PROVIDE_CARD_DETAILS,
        RECEIPT_PRINTED,
        REFERRAL,
        REFERRAL_CHECKED,
        SIGNATURE_CHECKED,
        TENDER_CREATED,
        UNDEFINED,
        UNKNOWN,
        WAIT_FOR_AMOUNT_ADJUSTMENT,
        WAIT_FOR_APP_SELECTION,
        WAIT_FOR_PIN
    }
}
