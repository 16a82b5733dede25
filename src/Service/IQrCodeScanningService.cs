/*
 * Scans a QR code asynchronously and returns the result as a string.
 */
using System.Threading.Tasks;

namespace Dalvanex.Service
{
    public interface IQrCodeScanningService
    {
        Task<string> ScanAsync();
    }
}
