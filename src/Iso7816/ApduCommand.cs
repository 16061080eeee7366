using System;
using System.Collections.Generic;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Iso7816
{
    /// <summary>
    /// A short ISO 7816-4 command: CLA INS P1 P2, then Lc and data when there is data, then Le
    /// when it is set. Le 0x00 asks for up to 256 bytes.
    /// </summary>
    public class ApduCommand
    {
        private readonly byte cla;
        private readonly byte ins;
        private readonly byte[] data;
        private readonly byte? le;

        public byte P1 { get; set; }

        public byte P2 { get; set; }

        /// <summary>
        /// The response type TransceiveAsync creates for this command.
        /// </summary>
        public Type ApduResponseType { get; set; } = typeof(ApduResponse);

        public ApduCommand(byte cla, byte ins, byte p1, byte p2, byte[] data) : this(cla, ins, p1, p2, data, null)
        {
        }

        public ApduCommand(byte cla, byte ins, byte p1, byte p2, byte[] data, byte? le)
        {
            this.cla = cla;
            this.ins = ins;
            this.P1 = p1;
            this.P2 = p2;
            this.data = data;
            this.le = le;
        }

        /// <summary>
        /// コマンドAPDUをSmartCardConnection.TransmitAsyncに渡すバッファにします。
        /// </summary>
        public IBuffer GetBuffer()
        {
            var apdu = new List<byte> { cla, ins, P1, P2 };
            if (data != null && data.Length > 0)
            {
                apdu.Add((byte)data.Length);
                apdu.AddRange(data);
            }
            if (le.HasValue)
            {
                apdu.Add(le.Value);
            }
            return CryptographicBuffer.CreateFromByteArray(apdu.ToArray());
        }
    }
}
