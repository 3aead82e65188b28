/*
 * Declares the read side of the contract: one operation that returns a JobData for objects of a
 * named type matching the given keys, with metadata passed by ref.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace TalvoNix.WebServices
{
    [ServiceContract(Namespace = WSNamespaces.HDNamespace)]
    public interface IOutputDataTransferService
    {
        [OperationContract]
        JobData GetObjectsByKey(string jobCode, string objectTypeName,
                                ObjectReference matchingKeys,
                                ref List<NameValuePair> transactionMetadata,
                                NameValuePair[] options);
    }
}
