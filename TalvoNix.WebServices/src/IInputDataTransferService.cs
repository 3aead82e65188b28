/*
 * Declares the write side of the service contract: operations that insert, update,
 * insert-or-update or delete objects for a job. Each operation takes the job code, the objects and
 * an options array, and returns a string. Every operation passes transactionMetadata by ref, so
 * the list the service ends with goes back to the caller.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace TalvoNix.WebServices
{
    /// <summary>
    /// Shares WSNamespaces.HDNamespace with the read contract, so changing that constant renames
    /// the XML namespace of both contracts at once.
    /// </summary>
    [ServiceContract(Namespace = WSNamespaces.HDNamespace)]
    public interface IInputDataTransferService
    {
        [OperationContract]
        string InsertObjects(string jobCode, DataContractObject[] objects,
                             List<DataContractObject> referencedData,
                             ref List<NameValuePair> transactionMetadata,
                             NameValuePair[] options);

        [OperationContract]
        string UpdateObjects(string jobCode, DataContractObject[] objects,
                             List<DataContractObject> referencedData,
                             ref List<NameValuePair> transactionMetadata,
                             NameValuePair[] options);

        [OperationContract]
        string InsertOrUpdateObjects(string jobCode, DataContractObject[] objects,
                                     List<DataContractObject> referencedData,
                                     ref List<NameValuePair> transactionMetadata,
                                     NameValuePair[] options);

        /// <summary>
        /// Unlike the three write operations above, delete takes no referencedData list, so objects
        /// it needs can travel only in the objects array itself.
        /// </summary>
        [OperationContract]
        string DeleteObjects(string jobCode, DataContractObject[] objects,
                             ref List<NameValuePair> transactionMetadata,
                             NameValuePair[] options);
    }
}
