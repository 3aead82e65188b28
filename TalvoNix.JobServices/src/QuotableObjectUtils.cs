/*
 * Provides static helpers that record or clear an awarded quote on an item that can be quoted,
 * check whether such an item may be deleted, and remove the quote and request-for-quote records
 * tied to it. Award and Unaward each wrap their field changes in a
 * BeginBatchOperation/EndBatchOperation pair on the item's job. VerifyCanBeDeleted throws
 * BusinessObjectDeleteException to stop a delete, either because commitments exist or because the
 * user declines the prompt. Delete performs no such checks: it removes quote records, deletes
 * unpublished RFQ items and detaches published ones. HasCommitmentsFunction is shared static state
 * read by VerifyCanBeDeleted.
 */
using System;
using System.Collections;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	public class QuotableObjectUtils
	{
		/// <summary>
		/// Must be assigned before VerifyCanBeDeleted runs off the business-object thread for an
		/// item that has quote records, because it is invoked directly there.
		/// </summary>
		public static Func<Job, IQuoteable, bool> HasCommitmentsFunction { get; set; }

		/// <summary>
		/// Does nothing when quoteable or quoteItem is null or the quote item has an empty
		/// QuoteUID; otherwise quoteable must also be a BusinessObject, since the cast result is
		/// dereferenced straight away.
		/// </summary>
		public static void Award(IQuoteable quoteable, IQuoteItem quoteItem, Guid currencyUid)
		{
			if (quoteable != null && quoteItem != null && quoteItem.QuoteUID != Guid.Empty)
			{
				BusinessObject businessObject = quoteable as BusinessObject;

				businessObject.Factory.BeginBatchOperation(businessObject.JobAttachedTo);

				quoteable.ChangeCurrency(currencyUid);
				quoteable.AwardeeUID = quoteItem.QuoteUID;
				quoteable.AwardeeDBEType = (int)quoteItem.MinorityType;
				quoteable.QuotedPrice = new UnitQuantity(businessObject, quoteItem.Price);
				quoteable.QuotedBond = new UnitQuantity(businessObject, quoteItem.Bond);
				quoteable.QuotedTaxes = new UnitQuantity(businessObject, quoteItem.Taxes);
                quoteable.QuotedConditions = new UnitQuantity(businessObject, quoteItem.Conditions);
                // The total is summed from the stored values of the four amounts set just above
                // and marked as Stored; for example, price 100, bond 5, taxes 8 and conditions 2
                // give 115.
                quoteable.QuotedTotal = new UnitQuantity(businessObject, quoteable.QuotedPrice.StoredValue + quoteable.QuotedBond.StoredValue + quoteable.QuotedTaxes.StoredValue + quoteable.QuotedConditions.StoredValue, ViewDependentValueType.Stored);
				quoteable.QuotedBusinessPhoneNumber = quoteItem.SellerPhone;
				quoteable.QuotedCompanyName = quoteItem.Seller;
				quoteable.QuotedContactName = quoteItem.ContactName;
				// VerifyCanBeDeleted treats an item as awarded only when AwardeeUID is set and
				// this cost source reports IsQuote.
				quoteable.CostSource = CostSourceFactory.GetFactory().GetQuoteCostSource(businessObject.JobAttachedTo);

				businessObject.Factory.EndBatchOperation(businessObject.JobAttachedTo);
			}
		}

		/// <summary>
		/// Restores the currency, clears the awardee and contact text, and resets each of the five
		/// quoted amounts to zero through CreateViewDependentValue; a null quoteable is ignored.
		/// </summary>
		public static void Unaward(IQuoteable quoteable)
		{
			if (quoteable != null)
			{
				BusinessObject businessObject = quoteable as BusinessObject;

				businessObject.Factory.BeginBatchOperation(businessObject.JobAttachedTo);

				quoteable.RestoreCurrency();
				quoteable.AwardeeUID = System.Guid.Empty;
				quoteable.AwardeeDBEType = 0;
				quoteable.QuotedPrice = (UnitQuantity)businessObject.CreateViewDependentValue("QuotedPrice", 0, ViewDependentValueType.Normal);
				quoteable.QuotedBond = (UnitQuantity)businessObject.CreateViewDependentValue("QuotedBond", 0, ViewDependentValueType.Normal);
				quoteable.QuotedConditions = (UnitQuantity)businessObject.CreateViewDependentValue("QuotedConditions", 0, ViewDependentValueType.Normal);
				quoteable.QuotedTaxes = (UnitQuantity)businessObject.CreateViewDependentValue("QuotedTaxes", 0, ViewDependentValueType.Normal);
				quoteable.QuotedTotal = (UnitQuantity)businessObject.CreateViewDependentValue("QuotedTotal", 0, ViewDependentValueType.Normal);
				quoteable.QuotedBusinessPhoneNumber = null;
				quoteable.QuotedCompanyName = null;
				quoteable.QuotedContactName = null;

				businessObject.Factory.EndBatchOperation(businessObject.JobAttachedTo);
			}
		}

		public static void VerifyCanBeDeleted(IQuoteable quoteable, BusinessObjectFactory quoteItemFactory, BusinessObjectFactory rfqItemFactory, string responseCode)
		{
			BusinessObject businessObject = quoteable as BusinessObject;

			if (businessObject != null)
			{
				businessObject.VerifyCanBeDeleted(new string[] { quoteItemFactory.TableName });

				// The commitment check and the confirmation prompt run only off the
				// business-object thread; on that thread only the base check above applies.
				if (!BusinessObjectFactory.IsBusinessObjectThread)
				{
					Job job = businessObject.JobAttachedTo;
					string quoteableName = (quoteable.ItemCode + " " + quoteable.Description).Trim();
					Guid itemUID = quoteable.UID;
					bool hasQuotes = quoteItemFactory.GetBusinessObjectsCount(job, "ItemUID", itemUID) > 0;

					// The delete is refused outright, with no prompt, when quote records exist and
					// the delegate reports commitments.
					if (hasQuotes && HasCommitmentsFunction(job, quoteable))
					{
						throw new BusinessObjectDeleteException(string.Format(UIContent.QuoteableObjectUtilsCommitmentError, quoteableName));
					}

					Guid awardeeUID = quoteable.AwardeeUID;
					bool isAwarded = awardeeUID != Guid.Empty && quoteable.CostSource != null && quoteable.CostSource.IsQuote;
					bool hasRfqs = false;

					// Only unpublished RFQ items count here, and the loop stops at the first one;
					// published items are detached by Delete rather than deleted.
					foreach (IRFQItem rfqItem in rfqItemFactory.GetBusinessObjects(job, "ItemUID", itemUID))
					{
						if (!rfqItem.IsPublished)
						{
							hasRfqs = true;

							break;
						}
					}

					if (hasQuotes || hasRfqs)
					{
						string hasQuotesOrRfqs = string.Empty;

						if (hasQuotes && hasRfqs)
						{
							hasQuotesOrRfqs = UIContent.QuoteableObjectUtilsQuotesAndRFQs;
						}
						else if (hasQuotes)
						{
							hasQuotesOrRfqs = UIContent.QuoteableObjectUtilsQuotes;
						}
						else
						{
							hasQuotesOrRfqs = UIContent.QuoteableObjectUtilsRFQs;
						}

						string awardee = string.Empty;

						if (isAwarded)
						{
							string quoteableType = null;

							BusinessObject quote = BusinessObjectManager.Instance.GetFactory("Quotes").GetBusinessObject(job, awardeeUID);

							if (quote != null)
							{
								quoteableType = quote.GetColumnString("Description");
							}

							string companyName = quoteable.QuotedCompanyName;
							string quoteableOwner = string.Empty;

							// If both texts are non-empty they go into the resource format; if
							// only one is, it is wrapped in single quotes; if neither is, the
							// owner text stays empty.
							if (quoteableType != null && quoteableType != string.Empty && companyName != null && companyName != string.Empty)
							{
								quoteableOwner += string.Format(UIContent.QuoteableObjectUtilsAwardeeQuoteFromCompany, quoteableType, companyName);
							}
							else if (quoteableType != null && quoteableType != string.Empty)
							{
								quoteableOwner += string.Format("'{0}'", quoteableType);
							}
							else if (companyName != null && companyName != string.Empty)
							{
								quoteableOwner += string.Format("'{0}'", companyName);
							}

							awardee = string.Format(UIContent.QuoteableObjectUtilsPromptDeleteAwarded, quoteableOwner);
						}

						// The same quotes/RFQs phrase fills both the third and fourth format
						// arguments.
						string prompt = string.Format(UIContent.QuoteableObjectUtilsPromptDelete, quoteableName, awardee, hasQuotesOrRfqs, hasQuotesOrRfqs);

						// A declined confirmation throws with true, which distinguishes it from
						// the commitment error thrown without a prompt.
						if (!BusinessObjectManager.Instance.GetConfirmationFromUser(responseCode, prompt, businessObject, false, true))
						{
							throw new BusinessObjectDeleteException(true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the object implements IQuoteable and reports IsQuoteable; in every other
		/// case nothing is removed.
		/// </summary>
		public static void Delete(BusinessObject quoteable, BusinessObjectFactory quoteItemFactory, BusinessObjectFactory rfqItemFactory)
		{
			if (quoteable is IQuoteable && ((IQuoteable)quoteable).IsQuoteable)
			{
				Job job = quoteable.JobAttachedTo;

				// The results are copied into an ArrayList so that the delete call receives a list
				// it can hold.
				ArrayList deleteList = new ArrayList(quoteItemFactory.GetBusinessObjects(job, "ItemUID", quoteable.UID));
				if (deleteList.Count > 0)
				{
					quoteItemFactory.DeleteBusinessObjects(job, deleteList);
				}

				deleteList = new ArrayList();
				ArrayList updateList = new ArrayList();

				foreach (IRFQItem rfqItem in rfqItemFactory.GetBusinessObjects(job, "ItemUID", quoteable.UID))
				{
					if (!rfqItem.IsPublished)
					{
						deleteList.Add(rfqItem);
					}
					else
					{
						updateList.Add(rfqItem);
					}
				}

				if (deleteList.Count > 0)
				{
					rfqItemFactory.DeleteBusinessObjects(job, deleteList);
				}

				if (updateList.Count > 0)
				{
					// Published RFQ items are kept, but their ItemUID is cleared inside one batch
					// so that they no longer point at the deleted item.
					rfqItemFactory.BeginBatchOperation(job);

					foreach (object rfqItem in updateList)
					{
						((IRFQItem)rfqItem).ItemUID = Guid.Empty;
					}

					rfqItemFactory.EndBatchOperation(job);
				}
			}
		}
	}
}
