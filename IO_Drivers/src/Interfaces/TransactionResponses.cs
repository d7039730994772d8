using IO_Tools;

namespace IO_Drivers.Interfaces;

/// <summary>
/// <inheritdoc cref="TransactionEvent"/>
/// </summary>
public enum EFTEventCode
{
    /// All events relating to inserting a card
    InsertCard,
    /// All events relating to swiping a card
    SwipeCard,
    /// All events relating to entering a pin on the terminal
    PINEntry,
    /// All events relating to removing a card from the terminal
    RemoveCard,
    /// Represents a response from the terminal that is unknown to the C#IO API
    Unknown
}

/// <summary>
/// When polling for a well-defined response, this struct will define the result of the transaction on the EFT Terminal.
/// <br/><br/>
/// Every EFT Terminal exhibits these properties in every situation, regardless of if this type is inherited by
/// another struct on the terminals implementation of this API. If you have not created or modified a struct
/// inheriting this struct, see the below table for the default values.
/// <br/>
/// <table align="center">
///    <tr>
///       <th align="center">
///          Property
///       </th>
///       <th align="center">
///          Default Value
///       </th>
///       <th align="center">
///          Requirement
///       </th>
///    </tr>
///    <tr>
///       <td>
///          <see cref="StatusCode"/>
///       </td>
///       <td>
///          <see cref="EFTStatusCode.UnexpectedMessage"/>
///       </td>
///       <td>
///          Must Implement
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="CardBrandIdentifier"/>
///       </td>
///       <td>
///          null
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="CardBrandName"/>
///       </td>
///       <td>
///          null
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="Receipt"/>
///       </td>
///       <td>
///          null
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="SignatureRequired"/>
///       </td>
///       <td>
///          false
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="AmountPayed"/>
///       </td>
///       <td>
///          0
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
///    <tr>
///       <td>
///          <see cref="AmountReturned"/>
///       </td>
///       <td>
///          0
///       </td>
///       <td>
///          May Implement if Terminal Returns Value
///       </td>
///    </tr>
/// </table>
/// </summary>
public struct EFTResponseDetails
{
    /// <inheritdoc cref="EFTStatusCode"/>
    public EFTStatusCode StatusCode;
    /// <summary>
    /// The identifier of the card brand as returned by the terminal during the transaction.
    /// <br/>
    /// May not exist and be null.
    /// </summary>
    public string? CardBrandIdentifier;
    /// <summary>
    /// The name of the card brand as returned by the terminal during the transaction
    /// <br/>
    /// May not exist and be null.
    /// </summary>
    public string? CardBrandName;
    /// <summary>
    /// A text-based receipt as returned by the terminal during the transaction
    /// <br/>
    /// May not exist and be null.
    /// </summary>
    public string? Receipt;
    /// <summary>
    /// Determines if a signature is required by the terminal
    /// <br/>
    /// May not exist.
    /// </summary>
    public bool SignatureRequired;
    /// <summary>
    /// The amount payed determined by the terminal.
    /// <br/>
    /// May not exist.
    /// </summary>
    public Double AmountPayed;
    /// <summary>
    /// The amount returned by the terminal.
    /// <br/>
    /// May not exist.
    /// </summary>
    public Double AmountReturned;
}
