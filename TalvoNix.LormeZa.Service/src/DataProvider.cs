using System;
using System.Net;
using System.Collections.Generic;
using System.IO;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// Posts a serialized work order to a single fixed URL and returns the raw response body. Each
    /// call opens its own request, so one instance can be reused for many calls.
    /// </summary>
    internal class DataProvider
    {
        /// <summary>
        /// Send Timeout in milliseconds
        /// </summary>
        private const int HTTP_SEND_TIMEOUT = 10 * 60 * 1000;

        /// <summary>
        /// The URL requests are posted to
        /// </summary>
        private readonly string mUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataProvider" /> class.
        /// </summary>
        /// <param name="url">The URL value.</param>
        /// <exception cref="System.ArgumentException">URL string can not be null or empty</exception>
        internal DataProvider(string url)
        {
            // Rejecting an empty URL here means the failure shows up at construction instead of at
            // WebRequest.Create on the first send.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentException("URL string can not be null or empty");
            }

            mUrl = url;
        }

        /// <summary>
        /// The job code is sent as the single "ProjectCode" parameter of a "GetData" request for
        /// the "Project" entity. The result is the response bytes, left unparsed.
        /// </summary>
        internal byte[] GetProjectData(string jobCode)
        {
            IntegrationWorkOrder workOrder = new IntegrationWorkOrder
            {
                RequestType = "GetData",
                EntityName = "Project",
                EntityParameters = new List<EntityParameter> { new EntityParameter { Name = "ProjectCode", Value = jobCode } }
            };

            return GetXML(workOrder);
        }

        private byte[] GetXML(IntegrationWorkOrder workOrder)
        {
            return SendViaHttp(workOrder.SerializeToByteArray());
        }

        /// <summary>
        /// Sends the via HTTP.
        /// </summary>
        /// <param name="xmlIn">The XML in.</param>
        /// <returns>The response body.</returns>
        private byte[] SendViaHttp(byte[] xmlIn)
        {
            // Stays null when the response has no stream, so callers must handle a null result.
            byte[] result = null;

            Stream dataStream = null;

            // Declared outside the first try so the response half can reuse the same request after
            // the write stream is closed.
            HttpWebRequest request;

            try
            {
                // Create a request using a URL that can receive a post.
                request = (HttpWebRequest)WebRequest.Create(this.mUrl);

                // Prepare request headers
                request.ContentType = "application/xml";
                // Must equal the exact byte count written below, or the request is sent short or
                // fails.
                request.ContentLength = xmlIn.Length;
                request.Method = "POST";
                request.AllowWriteStreamBuffering = true;
                // The timeout is ten minutes (10 * 60 * 1000 = 600000 ms), which allows for slow
                // project exports.
                request.Timeout = HTTP_SEND_TIMEOUT;

                // Get the request stream.
                dataStream = request.GetRequestStream();

                // Write the data to the request stream.
                using (var bw = new BinaryWriter(dataStream))
                {
                    // Write
                    bw.Write(xmlIn);
                }
            }
            finally
            {
                // The request stream must be closed before GetResponse, or the request body is
                // never completed.
                if (dataStream != null)
                {
                    // Close the Stream object.
                    dataStream.Close();
                }
            }

            Stream responseStream = null;

            HttpWebResponse response = null;

            try
            {
                // Will throw exception if not HttpWebRequest
                response = (HttpWebResponse)request.GetResponse();

                // Get the HTTP response message stream
                responseStream = response.GetResponseStream();

                if (responseStream != null)
                {
                    // Retrieve response from binary reader
                    using (var br = new BinaryReader(responseStream))
                    {
                        // Content-Length sizes the buffer when the server sends it. With chunked
                        // or unknown length the value is -1, so the body is read to its end.
                        var length = (int)response.ContentLength;

                        if (length < 0)
                        {
                            using (var ms = new MemoryStream())
                            {
                                responseStream.CopyTo(ms);
                                result = ms.ToArray();
                            }
                        }
                        else
                        {
                            result = new byte[length];

                            int offset = 0;

                            // Read may return fewer bytes than asked for, so the loop keeps going
                            // until the buffer is full. If the stream ends early, Read returns 0
                            // and an exception is thrown.
                            while (offset < length)
                            {
                                int read = br.Read(result, offset, length - offset);
                                if (read == 0)
                                {
                                    throw new EndOfStreamException("Response ended before the declared content length.");
                                }
                                offset += read;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (response != null)
                {
                    // Close the response object.
                    response.Close();
                }

                if (responseStream != null)
                {
                    // Close the Stream object.
                    responseStream.Close();
                }
            }

            return result;
        }
    }
}
