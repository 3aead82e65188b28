using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using TalvoNix.WebServices;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// WCF client of the Estimate API's input data-transfer service (IInputDataTransferService).
    /// Its endpoint is the client endpoint of that contract in the program's .config
    /// (system.serviceModel/client). A fault from the service carries the API's result XML as its
    /// reason; it is thrown as a CommunicationException whose InnerException is an ApiException
    /// holding the request and that response.
    /// </summary>
    public class DataTransferService : ClientBase<IInputDataTransferService>
    {
        public string InsertObjects(string jobCode, DataContractObject[] objects, List<DataContractObject> referencedData, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
        {
            try
            {
                return Channel.InsertObjects(jobCode, objects, referencedData, ref transactionMetadata, options);
            }
            catch (FaultException fault)
            {
                throw Refused(fault, objects);
            }
        }

        public string UpdateObjects(string jobCode, DataContractObject[] objects, List<DataContractObject> referencedData, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
        {
            try
            {
                return Channel.UpdateObjects(jobCode, objects, referencedData, ref transactionMetadata, options);
            }
            catch (FaultException fault)
            {
                throw Refused(fault, objects);
            }
        }

        public string DeleteObjects(string jobCode, DataContractObject[] objects, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
        {
            try
            {
                return Channel.DeleteObjects(jobCode, objects, ref transactionMetadata, options);
            }
            catch (FaultException fault)
            {
                throw Refused(fault, objects);
            }
        }

        private static CommunicationException Refused(FaultException fault, DataContractObject[] objects)
        {
            var request = new StringBuilder();
            using (var writer = new StringWriter(request))
            using (var xml = System.Xml.XmlWriter.Create(writer))
            {
                new DataContractSerializer(typeof(DataContractObject[])).WriteObject(xml, objects);
            }

            string response = fault.Message;
            return new CommunicationException(fault.Message, new ApiException(fault.Message, request.ToString(), response));
        }
    }
}
