/*
 * Builds fixed ISO 7816 command APDUs by passing class, instruction, P1, P2, optional data and an
 * optional expected-length byte to the Iso7816.ApduCommand base. Most classes are SELECT commands
 * whose data is a hex identifier turned into bytes by Util.StringToBytes. The rest verify a PIN,
 * send data for internal authentication, or read binary data at an offset held in P1 and P2.
 * ApduResponse adds nothing to its base.
 */
using Pcsc;
using System;
using System.Text;

namespace Pcsc
{
    public class CommandSelectInputAssistanceAP : Iso7816.ApduCommand
    {
        /// <summary>
        /// INS 0xA4 is SELECT; P1 0x04 selects by name, and P2 0x0C asks the card to return no
        /// response data.
        /// </summary>
        public CommandSelectInputAssistanceAP() : base(0x00, 0xA4, 0x04, 0x0c, Util.StringToBytes("D3921000310001010408"))
        {
            // With empty constructor
        }
    }

    public class CommandVerifyPin : Iso7816.ApduCommand
    {
        /// <summary>
        /// INS 0x20 is VERIFY; the PIN is sent as its ASCII bytes, with no padding or length check
        /// here.
        /// </summary>
        public CommandVerifyPin(string pin) : base(0x00, 0x20, 0x00, 0x91, System.Text.Encoding.ASCII.GetBytes(pin))
        {
            // With data
        }
    }
    public class CommandReadFourInfo : Iso7816.ApduCommand
    {
        /// <summary>
        /// P1 0x02 selects an elementary file by its two-byte identifier under the current
        /// application, so the result depends on which application was selected before.
        /// </summary>
        public CommandReadFourInfo() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("0002"))
        {
            // With empty constructor
        }
    }
    public class CommandReadAPBasicInfo : Iso7816.ApduCommand
    {
        public CommandReadAPBasicInfo() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("0005"))
        {
            // With empty constructor
        }
    }

    public class CommandSelectInternalAuth : Iso7816.ApduCommand
    {
        public CommandSelectInternalAuth() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("0007"))
        {
            // With empty constructor
        }
    }

    public class CommandSelectSignatureVerification : Iso7816.ApduCommand
    {
        public CommandSelectSignatureVerification() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("0004"))
        {
            // With empty constructor
        }
    }

    public class CommandReadMyNumber : Iso7816.ApduCommand
    {
        public CommandReadMyNumber() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("0003"))
        {
            // With empty constructor
        }
    }

    public class CommandInternalAuth : Iso7816.ApduCommand
    {
        /// <summary>
        /// The caller's bytes are sent as they are, and an expected length of 0x00, in a short
        /// APDU, asks for up to 256 bytes of response data.
        /// </summary>
        public CommandInternalAuth(byte[] signatureData) : base(0x80, 0x2a, 0x00, 0x00, signatureData, 0x00)
        {
            // With data
        }
    }

    public class CommandSelectApJpki : Iso7816.ApduCommand
    {
        public CommandSelectApJpki() : base(0x00, 0xA4, 0x04, 0x0c, Util.StringToBytes("D392F000260100000001"))
        {
            // With empty constructor
        }
    }

    public class CommandSelectAuthUserCert : Iso7816.ApduCommand
    {
        public CommandSelectAuthUserCert() : base(0x00, 0xA4, 0x02, 0x0c, Util.StringToBytes("000A"))
        {
            // With empty constructor
        }
    }

    public class CommandReadBinary : Iso7816.ApduCommand
    {
        /// <summary>
        /// The base gets P1 and P2 as zero and no data; the Address setter then overwrites P1 and
        /// P2 with the offset.
        /// </summary>
        public CommandReadBinary(UInt16 address, byte? expectedReturnBytes) : base(0x00, 0xB0, 0x00, 0x00, null, expectedReturnBytes)
        {
            // With data
            Address = address;
        }
        #region プロパティ
        /// <summary>
        /// Addressを取得、セットする。
        /// </summary>
        public UInt16 Address
        {
            // Rebuilds the offset with P1 as the high byte and P2 as the low byte, e.g. P1 0x01
            // and P2 0x23 give 0x0123.
            get { return (UInt16)((P1 << 8) + P2); }
            set
            {
                // Splits the 16-bit offset so that 0x0123 gives P1 0x01 and P2 0x23.
                P1 = (byte)(value >> 8);
                P2 = (byte)(value & 0xFF);
            }
        }
        #endregion プロパティ

    }

    public class ApduResponse : Iso7816.ApduResponse
    {
    }
}
