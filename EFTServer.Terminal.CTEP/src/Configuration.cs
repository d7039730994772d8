/*
 * Holds terminal settings that serialize to XML under a "Configuration" root, adding a request id,
 * a list of acquirer ids and a device logging flag to the settings kept by the base class. The
 * parameterless constructor fills fixed defaults, while the other passes a save callback and
 * chosen values to the base. Equality and hashing agree on the same fields.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace EFTServer.Terminal.CTEP
{
  [XmlRoot("Configuration")]
  public class Configuration : ConfigurationBase, IConfiguration, System.IEquatable<Configuration>
  {
    #region Config Parameters

    [Browsable(false)]
    public int RequestId { get; set; }

    [Browsable(false)]
    public List<string> AcquirerIds { get; set; }

    [ResDisplayName(typeof(BanksysRes), nameof(BanksysRes.DeviceLogging))]
    [Browsable(true)]
    public bool DeviceLogging { get; set; }

    #endregion

    #region Equals and HashCode

    public override bool Equals(object obj)
    {
      return (obj is Configuration e) && Equals(e);
    }

    public bool Equals(Configuration other)
    {
      // Equality checks the base settings, RequestId, DeviceLogging and only the number of
      // acquirer ids, with a null list counted as zero, as GetHashCode does.
      return base.Equals(other) &&
        (other != null) &&
        RequestId.Equals(other.RequestId) &&
        DeviceLogging.Equals(other.DeviceLogging) &&
        ((AcquirerIds?.Count ?? 0).Equals(other.AcquirerIds?.Count ?? 0));
    }

    #endregion
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor; this one passes a null save callback
    /// and the same values the other constructor uses as its optional defaults.
    /// </summary>
    public Configuration()
      : base(null, ReceiptOutputEnum.None, true, "NL", CurrencyEnum.CurrencySelectionByCard, "99999")
    {
      RequestId = 0;
      AcquirerIds = new List<string>();
      DeviceLogging = false;
    }

    public Configuration(
      System.Action<ITerminal, IConfiguration> save,
      int requestId,
      List<string> acquirerIds,
      ReceiptOutputEnum receiptOutput = ReceiptOutputEnum.None,
      bool logging = true,
      string languageCode = "NL",
      CurrencyEnum currency = CurrencyEnum.CurrencySelectionByCard,
      string password = "99999",
      bool deviceLogging = false)
      : base(save, receiptOutput, logging, languageCode, currency, password)
    {
      RequestId = requestId;
      // The list reference is stored as given and may be null; Equals and GetHashCode count null
      // as zero ids.
      AcquirerIds = acquirerIds;
      DeviceLogging = deviceLogging;
    }

    public override int GetHashCode()
    {
      // Each step multiplies by 32 and adds the next part, wrapping on overflow by default: base
      // hash 5, RequestId 2, three ids and DeviceLogging true give ((5*32+2)*32+3)*32+1 = 165985.
      return (((base.GetHashCode() * 32 + RequestId.GetHashCode()) * 32 + (AcquirerIds?.Count.GetHashCode() ?? 0)) * 32) + (DeviceLogging ? 1 : 0);
    }
  }
}
