/*
 * Encryption choice: None is 0 and AES_CTR, which is AES in counter mode, is 1.
 */
namespace CTEPDotNetLib.Transactions.MMI
{
    public enum EncryptionAlgorithm
    {
        None,
        AES_CTR
    }
}
