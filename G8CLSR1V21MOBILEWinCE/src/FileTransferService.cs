/*
 * Wraps four operations of the installer web service as typed methods over
 * SoapHttpClientProtocol.Invoke. Each wrapper sends its arguments in the order of its parameter
 * list and unpacks the returned array by position: the return value comes first, then status, then
 * result. The three downloads share Download and differ from GetVersionNumberR1V1 in argument
 * order (computer, domain, user instead of user, computer, domain) and in casting the payload to
 * byte[].
 */
using System.Web.Services;
using System.Web.Services.Protocols;
namespace EvtarenInstallerProxy.G8Installer
{
    /// <summary>
    /// Client of the installer web service (SOAP 1.1, document/literal).
    /// </summary>
    [WebServiceBinding(Name = "FileTransferServiceSoap", Namespace = "http://tempuri.org/")]
    public class FileTransferService : SoapHttpClientProtocol
    {
        public FileTransferService(string url)
        {
            // Set before any call, since Invoke posts every request to this address.
            this.Url = url;
        }

        [SoapDocumentMethod("http://tempuri.org/GetVersionNumberR1V1")]
        public string[] GetVersionNumberR1V1(string applicationID, string user, string computer, string domain, out string status, out string[] result)
        {
            object[] results = this.Invoke("GetVersionNumberR1V1", new object[] { applicationID, user, computer, domain });
            // Invoke returns the return value at index 0 and the out parameters after it in
            // declaration order, so status is at 1 and result at 2; a reply element of another
            // type makes the cast throw.
            status = (string)results[1];
            result = (string[])results[2];
            return (string[])results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DownloadMobileAppDll")]
        public byte[] DownloadMobileAppDll(string applicationID, string computer, string domain, string user, out string status, out string[] result)
        {
            // The name passed on must equal this method's own name, because Invoke finds the
            // SoapDocumentMethod attribute, and so the SOAPAction and the response layout, by
            // looking up the method of that name on this class.
            return Download("DownloadMobileAppDll", applicationID, computer, domain, user, out status, out result);
        }

        [SoapDocumentMethod("http://tempuri.org/DownloadMobileApp")]
        public byte[] DownloadMobileApp(string applicationID, string computer, string domain, string user, out string status, out string[] result)
        {
            return Download("DownloadMobileApp", applicationID, computer, domain, user, out status, out result);
        }

        [SoapDocumentMethod("http://tempuri.org/DownloadMobileAppConfigFile")]
        public byte[] DownloadMobileAppConfigFile(string applicationID, string computer, string domain, string user, out string status, out string[] result)
        {
            return Download("DownloadMobileAppConfigFile", applicationID, computer, domain, user, out status, out result);
        }

        private byte[] Download(string methodName, string applicationID, string computer, string domain, string user, out string status, out string[] result)
        {
            // The argument array must follow the parameter order of the calling wrapper, which
            // here is computer, domain, user, not the order GetVersionNumberR1V1 uses.
            object[] results = this.Invoke(methodName, new object[] { applicationID, computer, domain, user });
            status = (string)results[1];
            result = (string[])results[2];
            return (byte[])results[0];
        }
    }
}
