/*
 * Reads an outer element tagged 7F 21 from a smart card connection via TLVReader, then a public
 * key under 5F 4E and signature data under 5F 37, in that order. Helpers hash the public key value
 * and copy three fixed slices out of it, ProverKeyID, E and N, while ToString renders all parts as
 * hex.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    public class SignatureVerificationDTO
    {
        public byte[] Tag { get; } = { 0x7F, 0x21 };
        public byte[] Length { get; private set; }

        public byte[] PublicKeyTag { get; } = { 0x5F, 0x4E };
        public byte[] PublicKeyLength { get; private set; }
        public byte[] PublicKey { get; private set; }

        public byte[] SignatureDataTag { get; } = { 0x5F, 0x37 };
        public byte[] SignatureDataLength { get; private set; }
        public byte[] SignatureData { get; private set; }

        private SignatureVerificationDTO()
        {
        }

        public static async Task<SignatureVerificationDTO> ReadFromCard(SmartCardConnection connection)
        {
            SmartCardUtils.TLVReader reader = new SmartCardUtils.TLVReader(connection);
            SignatureVerificationDTO dto = new SignatureVerificationDTO();

            await reader.ReadPair(dto.Tag);
            dto.Length = reader.Length;

            await reader.ReadTriple(dto.PublicKeyTag);
            dto.PublicKeyLength = reader.Length;
            dto.PublicKey = reader.Value;

            await reader.ReadTriple(dto.SignatureDataTag);
            dto.SignatureDataLength = reader.Length;
            dto.SignatureData = reader.Value;
                    
            return dto;
        }

        /// <summary>
        /// Unlike InternalAuthDTO and MyNumberDTO, only the public key value is hashed; its tag and
        /// length bytes are not included.
        /// </summary>
        public byte[] GetSHA256Hash()
        {
            using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(PublicKey);
            }
        }

        /// <summary>
        /// Returns a new copy of the first 16 bytes of PublicKey.
        /// </summary>
        public byte[] ProverKeyID
        {
            get
            {
                var keyID = new byte[16];
                Array.Copy(PublicKey, 0, keyID, 0, keyID.Length);
                return keyID;
            }
        }

        /// <summary>
        /// Three bytes from offset 34; bytes 16 to 33 of PublicKey are not exposed by any member
        /// here.
        /// </summary>
        public byte[] PublicKeyE
        {
            get
            {
                var e = new byte[3];
                Array.Copy(PublicKey, 34, e, 0, e.Length);
                return e;
            }
        }

        /// <summary>
        /// 256 bytes from offset 41, so PublicKey must hold at least 297 bytes (41 + 256); a
        /// shorter key makes Array.Copy throw ArgumentException.
        /// </summary>
        public byte[] PublicKeyN
        {
            get
            {
                var n = new byte[256];
                Array.Copy(PublicKey, 41, n, 0, n.Length);
                return n;
            }
        }

        public override string ToString()
        {
            return "全体タグ=" + BitConverter.ToString(Tag)
                + ", 全体長さ=" + BitConverter.ToString(Length)
                + ", 公開鍵タグ=" + BitConverter.ToString(PublicKeyTag)
                + ", 公開鍵長さ=" + BitConverter.ToString(PublicKeyLength)
                + ", 公開鍵=" + BitConverter.ToString(PublicKey)
                + ", 署名データタグ=" + BitConverter.ToString(SignatureDataTag)
                + ", 署名データ長さ=" + BitConverter.ToString(SignatureDataLength)
                + ", 署名データ=" + BitConverter.ToString(SignatureData);
        }
    }
}
