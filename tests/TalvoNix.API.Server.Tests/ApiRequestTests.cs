using System;
using TalvoNix.API.Common;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.API.Server.Tests
{
    public class ApiRequestTests
    {
        static ApiRequest Parse(string settings, string jobs = "")
        {
            return new ApiRequest(Protocol.HttpWebServices, null, null, "<HD>" + settings + jobs + "</HD>");
        }

        [Fact]
        public void RequestSettingsGiveTheRequestIdAsyncFlagAndResponseReceiver()
        {
            var id = Guid.NewGuid();
            var request = Parse(@"
<Settings>
  <RequestID>" + id + @"</RequestID>
  <AsyncCall />
  <ReturnURI containsUserInfo=""true"">http://apiuser:secret@client.example.org:8123/receive</ReturnURI>
</Settings>", "<Jobs><Job Code=\"J1\" /></Jobs>");

            Assert.Empty(request.ValidationErrors);
            Assert.False(request.HasValidationErrors);
            Assert.Equal(id, request.RequestID);
            Assert.True(request.RequestIncludedRequestID);
            Assert.True(request.IsAsync);
            Assert.True(request.HasJobs);
            Assert.True(request.HasValidResponseReceiver);
            var client = request.ResponseClientInfo;
            Assert.Equal(Protocol.HttpWebServices, client.ResponseProtocol);
            Assert.Equal("client.example.org", client.Hostname);
            Assert.Equal(8123, client.Port);
            Assert.Equal("example.org", client.Domain);
            Assert.Equal("apiuser", client.Username);
            Assert.Equal("secret", client.Password);
        }

        [Fact]
        public void SettingsWrittenWithoutWhitespaceAreAllRead()
        {
            var id = Guid.NewGuid();
            var request = Parse("<Settings><RequestID>" + id + "</RequestID><AsyncCall/><Username>u1</Username><Password>p1</Password></Settings>");

            Assert.Equal(id, request.RequestID);
            Assert.True(request.IsAsync);
            Assert.Equal("u1", request.ResponseClientInfo.Username);
            Assert.Equal("p1", request.ResponseClientInfo.Password);
        }
        [Fact]
        public void EscapedTextInSettingsIsReadAsItsCharacters()
        {
            var request = Parse("<Settings><ReturnURI>http://client.example.org/receive?a=1&amp;b=2</ReturnURI><Username>u&amp;1</Username><Password>p&lt;1</Password></Settings>");

            Assert.True(request.HasValidResponseReceiver);
            Assert.Equal("http://client.example.org/receive?a=1&b=2", request.ResponseClientInfo.ResponseURI);
            Assert.Equal("u&1", request.ResponseClientInfo.Username);
            Assert.Equal("p<1", request.ResponseClientInfo.Password);
        }

        [Fact]
        public void MalformedSettingsAreReportedAsValidationErrors()
        {
            var request = Parse("<Settings><RequestID>x</Settings>");

            Assert.True(request.HasValidationErrors);
            Assert.NotEqual(Guid.Empty, request.RequestID);
            Assert.Equal(new[] { string.Format(UIContent.ApiErrorRequestHasFailedValidation, request.RequestID) }, request.ValidationErrors);
        }

        [Fact]
        public void RequestTypesThatExcludeEachOtherAreRejected()
        {
            var both = Parse("<Settings><AsyncCall/><GetRequestStatus RequestID=\"" + Guid.NewGuid() + "\"/></Settings>");
            Assert.True(both.HasValidationErrors);
            Assert.Contains(both.ValidationErrors, e => e.Contains("mutually exclusive"));

            var id = Guid.NewGuid();
            var savedWithJobs = Parse("<Settings><GetSavedResponse RequestID=\"" + id + "\"/></Settings>", "<Jobs/>");
            Assert.True(savedWithJobs.IsGetSavedResponseRequest);
            Assert.Equal(id, savedWithJobs.RequestID);
            Assert.Contains(savedWithJobs.ValidationErrors, e => e.Contains("cannot be used with 'Jobs'"));
        }

        [Fact]
        public void InvalidRequestIdIsReplacedAndReported()
        {
            var request = Parse("<Settings><RequestID>not-a-guid</RequestID></Settings>");

            Assert.NotEqual(Guid.Empty, request.RequestID);
            Assert.Equal(new[] { string.Format(UIContent.ApiErrorInvalidRequestID, "not-a-guid"), string.Format(UIContent.ApiNewRequestIDCreated, request.RequestID) },
                         request.ValidationErrors);
        }

        [Fact]
        public void ResponseReceiverIsCheckedBySchemeAndUserInfo()
        {
            var tcp = Parse("<Settings><ReturnURI>net.tcp://client.example.org:9000/receive</ReturnURI></Settings>");
            Assert.True(tcp.HasValidResponseReceiver);
            Assert.Equal(Protocol.NetTcp, tcp.ResponseClientInfo.ResponseProtocol);
            Assert.Null(tcp.ResponseClientInfo.Domain);

            var ftp = Parse("<Settings><ReturnURI>ftp://client.example.org/receive</ReturnURI></Settings>");
            Assert.False(ftp.HasValidResponseReceiver);
            Assert.Null(ftp.ResponseClientInfo.ResponseProtocol);
            Assert.Contains(UIContent.ApiErrorInvalidResponseReceiver, ftp.ValidationErrors);

            var noUser = Parse("<Settings><ReturnURI containsUserInfo=\"true\">http://client.example.org/receive</ReturnURI></Settings>");
            Assert.False(noUser.HasValidResponseReceiver);
            Assert.True(noUser.HasValidationErrors);
        }
    }
}

