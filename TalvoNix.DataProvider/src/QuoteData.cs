using System.Collections.Generic;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// Supplier quote, mapped to the Quotes table for the Project entity set. This type has no
  /// "Specified" flags, so every value member, zeros included, is always written.
  /// </summary>
  [MappedTable("Quotes", Entities = EntityFlags.Project, IsPublic = true)]
  public class QuoteData : BusinessObjectData
  {
    /// <summary>
    /// Mapped as non-nullable yet not set from source, so whatever fills this record must supply
    /// it; ContactUID follows the same rule.
    /// </summary>
    [MappedProperty(IsNullable = false, SetFromSource = false)]
    public string UID { get; set; }

    /// <summary>
    /// "Awarded"
    /// </summary>
    [MappedProperty()]
    public bool Awarded { get; set; }

    /// <summary>
    /// "AwardedItemsCount", "AcceptedQuoteItemCount+RejectedQuoteItemCount" 
    /// </summary>
    [MappedProperty()]
    public int AwardedItemsCount { get; set; }

    /// <summary>
    /// "BuyerQuote"
    /// </summary>
    [MappedProperty()]
    public bool BuyerQuote { get; set; }

    /// <summary>
    /// "BuyerStatus"
    /// </summary>
    [MappedProperty()]
    public string BuyerStatus { get; set; }

    /// <summary>
    /// "Contact", "ContactUID"
    /// </summary>
    [MappedProperty(IsNullable = false, SetFromSource = false)]
    public string ContactUID { get; set; }

    /// <summary>
    /// "Description"
    /// </summary>
    [MappedProperty()]
    public string Description { get; set; }

    /// <summary>
    /// "HasCommitments"
    /// </summary>
    [MappedProperty()]
    public bool HasCommitments { get; set; }

    /// <summary>
    /// "ItemsTotal"
    /// </summary>
    [MappedProperty()]
    public double ItemsTotal { get; set; }

    /// <summary>
    /// "ItemTaxes"
    /// </summary>
    [MappedProperty()]
    public double ItemTaxes { get; set; }

    /// <summary>
    /// "Note"
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string Note { get; set; }

    /// <summary>
    /// "QuoteItem"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public List<QuoteItemData> QuoteItems { get; set; }

    /// <summary>
    /// "QuoteStatus"
    /// </summary>
    [MappedProperty()]
    public string QuoteStatus { get; set; }

    /// <summary>
    /// "QuoteTotal"
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public double QuoteTotal { get; set; }

    /// <summary>
    /// "RFQ", "RFQUID"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public string RFQUID { get; set; }

    /// <summary>
    /// "Seller"
    /// </summary>
    [MappedProperty()]
    public string Seller { get; set; }

    /// <summary>
    /// "SellerEMail"
    /// </summary>
    [MappedProperty()]
    public string SellerEMail { get; set; }

    /// <summary>
    /// "Tag1", "Tag1UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag1UID", SetFromSource = false)]
    public UserTagData Tag1UID { get; set; }

    /// <summary>
    /// "Tag2", "Tag2UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag2UID", SetFromSource = false)]
    public UserTagData Tag2UID { get; set; }

    /// <summary>
    /// "Tag3", "Tag3UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "Tag3UID", SetFromSource = false)]
    public UserTagData Tag3UID { get; set; }
  }
}
