// Stand-in for an IC card with the input-assistance application and JPKI, in the stand-in reader.
// Its files are built on connecting, from the card file (see card.txt) and the fixed test keys and
// test certificate in keys/. The tries left for the PIN are written back to the card file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace Windows.Devices.SmartCards
{
    internal class StandInCard
    {
        private const string InputAssistanceAP = "D3921000310001010408";
        private const string JpkiAP = "D392F000260100000001";
        private const int MaxTries = 3;

        /// <summary>
        /// The issuer key's ID, the same as in the record of MKPF.resource.JKY5000033.txt.
        /// </summary>
        private static readonly byte[] IssuerKeyId = Encoding.ASCII.GetBytes("STANDIN-ISSUER01");

        private readonly string cardFile;
        private readonly string[] lines;
        private readonly RSAParameters internalAuthKey;
        private readonly Dictionary<string, Dictionary<string, byte[]>> aps;
        private Dictionary<string, byte[]> selectedAp;
        private byte[] selectedFile;

        internal StandInCard(string cardFile)
        {
            this.cardFile = cardFile;
            lines = File.ReadAllLines(cardFile, Encoding.UTF8);
            var issuerKey = LoadKey("issuer.xml");
            var signatureKey = LoadKey("signature.xml");
            internalAuthKey = LoadKey("internalauth.xml");

            var fourInfo = Concat(Tlv(0xDF22, Item("name")), Tlv(0xDF23, Item("address")),
                Tlv(0xDF24, Item("birthdate")), Tlv(0xDF25, Item("sex")));
            var myNumber = Concat(Tlv(0xDF31, Item("number")), Tlv(0xDF32, Sha256(fourInfo)));
            // 鍵ID(16) + 予備(10) + 公開鍵レコード(271): E at 34, N at 41.
            var signatureKeyCert = Concat(IssuerKeyId, new byte[10], PublicKeyRecord(signatureKey));
            var internalAuthPKey = Tlv(0xDF51, PublicKey(internalAuthKey));
            var userCert = string.Concat(ReadResource("usercert.pem").Split('\n').Where(line => !line.StartsWith("-----")));

            aps = new Dictionary<string, Dictionary<string, byte[]>>
            {
                [InputAssistanceAP] = new Dictionary<string, byte[]>
                {
                    ["0005"] = Tlv(0xFF40, Concat(Tlv(0xDF41, new byte[] { 0x01, 0x00 }), Tlv(0xDF42, IssuerKeyId))),
                    ["0002"] = Tlv(0xFF20, Concat(Tlv(0xDF21, new byte[0]), fourInfo)),
                    ["0003"] = Tlv(0xFF30, Concat(myNumber, Tlv(0xDF33, Sign(signatureKey, myNumber)))),
                    ["0004"] = Tlv(0x7F21, Concat(Tlv(0x5F4E, signatureKeyCert), Tlv(0x5F37, Sign(issuerKey, signatureKeyCert)))),
                    ["0007"] = Tlv(0xFF50, Concat(internalAuthPKey, Tlv(0xDF52, Sign(signatureKey, internalAuthPKey)))),
                },
                [JpkiAP] = new Dictionary<string, byte[]>
                {
                    ["000A"] = Convert.FromBase64String(userCert),
                },
            };
        }

        /// <summary>
        /// コマンドAPDUを処理し、レスポンスAPDU（データ + SW1 SW2）を返します。
        /// </summary>
        internal byte[] Transmit(byte[] apdu)
        {
            // CLA INS P1 P2 [Lc data] [Le]; a single byte after the header is Le.
            var data = apdu.Length > 5 ? apdu.Skip(5).Take(apdu[4]).ToArray() : new byte[0];
            // Only short commands are parsed, unlike the ISO 7816-4 extended form: a command with
            // Lc 00 followed by two length bytes is read as one with no data and Le taken from the
            // byte after Lc.
            int le = apdu.Length == 5 ? apdu[4] : (apdu.Length > 5 + data.Length ? apdu[5 + data.Length] : 0);
            switch ((apdu[0] << 8) | apdu[1])
            {
                case 0x00A4:
                    return Select(apdu[2], BitConverter.ToString(data).Replace("-", ""));
                case 0x00B0:
                    return ReadBinary((apdu[2] << 8) | apdu[3], le == 0 ? 256 : le);
                case 0x0020:
                    return Verify(Encoding.ASCII.GetString(data));
                case 0x802A:
                    return Concat(InternalAuthenticate(data), Status(0x90, 0x00));
                default:
                    return Status(0x6D, 0x00);
            }
        }

        private byte[] Select(byte p1, string name)
        {
            Dictionary<string, byte[]> ap;
            byte[] file;
            // P1 04: DF名（AP）による選択、P1 02: AP内のファイルIDによる選択
            if (p1 == 0x04 && aps.TryGetValue(name, out ap))
            {
                selectedAp = ap;
                selectedFile = null;
                return Status(0x90, 0x00);
            }
            if (p1 == 0x02 && selectedAp != null && selectedAp.TryGetValue(name, out file))
            {
                selectedFile = file;
                return Status(0x90, 0x00);
            }
            return Status(0x6A, 0x82);
        }

        private byte[] ReadBinary(int offset, int length)
        {
            if (selectedFile == null)
            {
                return Status(0x69, 0x86);
            }
            if (offset >= selectedFile.Length)
            {
                return Status(0x6B, 0x00);
            }
            return Concat(selectedFile.Skip(offset).Take(length).ToArray(), Status(0x90, 0x00));
        }

        private byte[] Verify(string pin)
        {
            int tries = int.Parse(Encoding.UTF8.GetString(Item("tries")));
            if (tries == 0)
            {
                return Status(0x69, 0x84);
            }
            bool matched = pin == Encoding.UTF8.GetString(Item("pin"));
            tries = matched ? MaxTries : tries - 1;
            // 残り試行回数はカードファイルに保存し、次回の実行でも引き継ぐ
            int index = Array.FindIndex(lines, line => line.StartsWith("tries="));
            lines[index] = "tries=" + tries;
            File.WriteAllLines(cardFile, lines, new UTF8Encoding(false));
            return matched ? Status(0x90, 0x00) : Status(0x63, (byte)(0xC0 | tries));
        }

        /// <summary>
        /// Signs the DigestInfo it receives with the internal-auth key (PKCS#1 v1.5, block type 01).
        /// </summary>
        private byte[] InternalAuthenticate(byte[] digestInfo)
        {
            int size = internalAuthKey.Modulus.Length;
            var block = Enumerable.Repeat((byte)0xFF, size).ToArray();
            block[0] = 0x00;
            block[1] = 0x01;
            block[size - digestInfo.Length - 1] = 0x00;
            Array.Copy(digestInfo, 0, block, size - digestInfo.Length, digestInfo.Length);
            var signature = BigInteger.ModPow(ToInteger(block), ToInteger(internalAuthKey.D), ToInteger(internalAuthKey.Modulus))
                .ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();
            return Concat(new byte[size - signature.Length], signature);
        }

        /// <summary>
        /// カードファイルの「名前=値」の行から値をUTF-8で取り出します。
        /// </summary>
        private byte[] Item(string name)
        {
            var line = lines.First(l => l.StartsWith(name + "="));
            return Encoding.UTF8.GetBytes(line.Substring(name.Length + 1));
        }

        private static string ReadResource(string name)
        {
            using (var reader = new StreamReader(typeof(StandInCard).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        private static RSAParameters LoadKey(string name)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(ReadResource(name));
                return rsa.ExportParameters(true);
            }
        }

        /// <summary>
        /// E tag, E length, E (3 bytes), N tag, N length (3 bytes), N (256 bytes): 265 bytes.
        /// </summary>
        private static byte[] PublicKey(RSAParameters key)
        {
            return Concat(new byte[] { 0x82, 0x03 }, key.Exponent, new byte[] { 0x81, 0x82, 0x01, 0x00 }, key.Modulus);
        }

        /// <summary>
        /// The layout that SWDataFileRecordDTO reads: 6 fixed bytes, then the public key.
        /// </summary>
        private static byte[] PublicKeyRecord(RSAParameters key)
        {
            return Concat(new byte[6], PublicKey(key));
        }

        private static byte[] Sign(RSAParameters key, byte[] data)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(key);
                return rsa.SignHash(Sha256(data), CryptoConfig.MapNameToOID("SHA256"));
            }
        }

        private static byte[] Sha256(byte[] data)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(data);
            }
        }

        /// <summary>
        /// Tag, length and value; a length of 128 to 255 in the 81 form, of 256 and more in the 82 form.
        /// </summary>
        private static byte[] Tlv(int tag, byte[] value)
        {
            var length = value.Length < 0x80
                ? new byte[] { (byte)value.Length }
                : value.Length < 0x100
                ? new byte[] { 0x81, (byte)value.Length }
                : new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length };
            return Concat(new byte[] { (byte)(tag >> 8), (byte)tag }, length, value);
        }

        private static BigInteger ToInteger(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        private static byte[] Status(byte sw1, byte sw2)
        {
            return new byte[] { sw1, sw2 };
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }
    }
}
