// Stand-in for the client library's interop type. The COM server behind it is not rebuilt: under
// Mono, Marshal.GetTypeFromCLSID throws PlatformNotSupportedException before this type is used.
namespace MKPFWindowsClientAppLib
{
    public interface WindowsClientApp
    {
        string WindowsClientApp(string className, string methodName, string sessionId, string token, string signatureTarget);
    }
}
