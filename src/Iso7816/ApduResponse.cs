using System;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Iso7816
{
    /// <summary>
    /// A response from the card: the data, then the two status words SW1 and SW2.
    /// </summary>
    public class ApduResponse
    {
        public byte[] ResponseData { get; private set; }

        public byte SW1 { get; private set; }

        public byte SW2 { get; private set; }

        /// <summary>
        /// 90 00 is the only status word that means the command succeeded.
        /// </summary>
        public bool Succeeded
        {
            get { return SW1 == 0x90 && SW2 == 0x00; }
        }

        /// <summary>
        /// レスポンスAPDUをデータとステータスワードに分けます。
        /// </summary>
        public void ExtractResponse(IBuffer buffer)
        {
            byte[] response;
            CryptographicBuffer.CopyToByteArray(buffer, out response);
            ResponseData = new byte[response.Length - 2];
            Array.Copy(response, ResponseData, ResponseData.Length);
            SW1 = response[response.Length - 2];
            SW2 = response[response.Length - 1];
        }
    }
}
