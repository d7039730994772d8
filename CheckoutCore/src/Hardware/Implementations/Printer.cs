
/*
 * Enums that separate receipt kinds from document kinds; both include a Report member.
 */
namespace CheckoutCore.Hardware.Implementations
{
    public enum ReceiptType
    {
        Receipt,
        Report
    }

    public enum DocumentType
    {
        Invoice,
        Report
    }
}
