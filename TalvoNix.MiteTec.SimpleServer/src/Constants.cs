/*
 * Shared framing values: signature GUIDs for TCP request and response frames, and the name of the
 * HTTP request header.
 */
using System;

namespace TalvoNix.MiteTec.SimpleServer
{
    public static class Constants
    {
        public readonly static Guid REQUEST_SIGNATURE = new Guid("{AE02F61E-B4FE-4142-BF09-54F487F23C73}");
        public const string REQUEST_SIGNATURE_STR = "HD_REQUEST_SIGNATURE";

        public readonly static Guid RESPONSE_SIGNATURE = new Guid("{3927FD3A-E0B5-4194-9246-6562A194AF11}");

        /// <summary>
        /// 16 bytes of Guid followed by a 4-byte Int32 length.
        /// </summary>
        public const int HeaderSize = 20;
    }
}
