/*
 * Client-side counterparts of the two listeners: each sends a UTF-8 XML string to a server and
 * returns the UTF-8 reply as a string. SendXmlHttp posts the body with the signature header and
 * reads exactly Content-Length bytes of the response. SendXmlTcp wraps the body in the 20-byte
 * request header and writes it on one connection, then reads a 20-byte response header, checks the
 * response signature and reads the declared number of bytes. A reply cut off partway raises
 * EndOfStreamException.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Net;

namespace TalvoNix.MiteTec.SimpleServer
{
    public static class Helper
    {
        public static string SendXmlHttp(string url, string xmlIn)
        {
            // No credentials are attached when user is null.
            return SendXmlHttp(url, xmlIn, null, null, null);
        }

        public static string SendXmlHttp(string url, string xmlIn, string user, string pwd, string domain)
        {
            string strRet = string.Empty;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Credentials are attached only when a user name is given; pwd and domain are then
            // passed as they are.
            if (!string.IsNullOrEmpty(user))
            {
                request.Credentials = new NetworkCredential(user, pwd, domain);
            }

            byte[] byteMessage = Encoding.UTF8.GetBytes(xmlIn);

            request.ContentType = "application/xml";
            // ContentLength is the UTF-8 byte count, not the character count; for example "é"
            // counts as 2.
            request.ContentLength = byteMessage.Length;
            request.Method = "POST";
            request.AllowWriteStreamBuffering = true;
            // The header's name and its value are both REQUEST_SIGNATURE_STR.
            request.Headers[Constants.REQUEST_SIGNATURE_STR] = Constants.REQUEST_SIGNATURE_STR;

            Stream stream = request.GetRequestStream();
            HttpWebResponse response;
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(byteMessage);
            }
            stream.Close();

            response = (HttpWebResponse)request.GetResponse();
            stream = response.GetResponseStream();
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The whole response is read into a buffer sized from Content-Length; a stream
                // that ends first raises EndOfStreamException instead of returning partial text.
                int length = (int)response.ContentLength;
                byte[] readBuffer = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = reader.Read(readBuffer, read, length - read);
                    if (n == 0)
                    {
                        throw new EndOfStreamException("Response: Unexpected end of data.");
                    }
                    read += n;
                }
                strRet = Encoding.UTF8.GetString(readBuffer, 0, read);
            }
            response.Close();
            stream.Close();
            stream = null;

            return strRet;
        }


        public static string SendXmlTcp(string host, int port, string xmlIn)
        {
            // Valid ports are 0 to 65535; for example 70000 is rejected before any connection is
            // attempted.
            if (port < ushort.MinValue || port > ushort.MaxValue)
            {
                throw new ArgumentException(string.Format("Port: {0}. Must be between {1} and {2}", port, ushort.MinValue, ushort.MaxValue));
            }

            // in-data
            using (TcpClient client = new TcpClient(host, port))
            {
                string strRet = string.Empty;

                byte[] byteMessage = System.Text.Encoding.UTF8.GetBytes(xmlIn);

                // Example: a 50-byte UTF-8 message becomes a 70-byte frame; the writer fills
                // sendBuffer exactly, so the fixed-size MemoryStream never needs to grow.
                byte[] sendBuffer = new byte[Constants.HeaderSize + byteMessage.Length];
                using (MemoryStream stream = new MemoryStream(sendBuffer))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(Constants.REQUEST_SIGNATURE.ToByteArray());
                    // The length is written little-endian as an Int32, matching the listener's
                    // ReadInt32.
                    writer.Write(byteMessage.Length);
                    writer.Write(byteMessage);
                }
                // release memory
                byteMessage = null;

                using (NetworkStream ns = client.GetStream())
                {
                    ns.Write(sendBuffer, 0, sendBuffer.Length);

                    byte[] readBuffer = new byte[Constants.HeaderSize];

                    // A first read of 0 bytes means the server closed without replying; the method
                    // then returns an empty string.
                    int read = ns.Read(readBuffer, 0, Constants.HeaderSize);
                    if (read > 0)
                    {
                        while (read < Constants.HeaderSize)
                        {
                            int n = ns.Read(readBuffer, read, Constants.HeaderSize - read);
                            if (n == 0)
                            {
                                throw new EndOfStreamException("Response: Unexpected end of header.");
                            }
                            read += n;
                        }

                        int length = -1;
                        using (MemoryStream stream = new MemoryStream(readBuffer))
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Any failure while reading or checking the signature surfaces as the
                            // same InvalidDataException.
                            try
                            {
                                Guid signature = new Guid(reader.ReadBytes(16));
                                if (!signature.Equals(Constants.RESPONSE_SIGNATURE))
                                {
                                    throw new InvalidDataException("Response: Invalid signature.");
                                }
                            }
                            catch
                            {
                                throw new InvalidDataException("Response: Invalid signature.");
                            }

                            length = reader.ReadInt32();
                        }

                        if (length < 0)
                        {
                            throw new InvalidDataException("Response: Negative length.");
                        }

                        // A length of 0 returns an empty string without further reads.
                        if (length > 0)
                        {
                            readBuffer = new byte[length];
                            // As with the header, a first read of 0 leaves the result empty, while
                            // a stream that ends after some bytes throws.
                            read = ns.Read(readBuffer, 0, length);

                            if (read > 0)
                            {
                                while (read < length)
                                {
                                    int n = ns.Read(readBuffer, read, length - read);
                                    if (n == 0)
                                    {
                                        throw new EndOfStreamException("Response: Unexpected end of data.");
                                    }
                                    read += n;
                                }
                                strRet = Encoding.UTF8.GetString(readBuffer, 0, read);
                            }
                        }                   
                    }
                }

                return strRet;
            }
        }
    }
}
