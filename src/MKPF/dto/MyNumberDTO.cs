/*
 * Reads an outer element tagged FF 30 from a smart card connection via TLVReader, then three inner
 * elements in order: data under DF 31, a value stored as FourInfoHash under DF 32, and signature
 * data under DF 33. GetSHA256Hash digests the first two inner elements, and ToString shows every
 * tag, length and value as hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    public class MyNumberDTO
    {
        public byte[] Tag { get; } = { 0xFF, 0x30 };
        public byte[] Length { get; private set; }

        public byte[] DataTag { get; } = { 0xDF, 0x31 };
        public byte[] DataLength { get; private set; }
        public byte[] Data { get; private set; }

        public byte[] FourInfoTag { get; } = { 0xDF, 0x32 };
        public byte[] FourInfoLength { get; private set; }
        public byte[] FourInfoHash { get; private set; }

        public byte[] SignatureTag { get; } = { 0xDF, 0x33 };
        public byte[] SignatureLength { get; private set; }
        public byte[] SignatureData { get; private set; }

        private MyNumberDTO()
        {
        }

        public static async Task<MyNumberDTO> ReadFromCard(SmartCardConnection connection)
        {
            SmartCardUtils.TLVReader reader = new SmartCardUtils.TLVReader(connection);
            MyNumberDTO dto = new MyNumberDTO();

            // The outer element gives only its Length; each later ReadTriple result is copied from
            // the reader's Length and Value before the next call.
            await reader.ReadPair(dto.Tag);
            dto.Length = reader.Length;

            await reader.ReadTriple(dto.DataTag);
            dto.DataLength = reader.Length;
            dto.Data = reader.Value;

            await reader.ReadTriple(dto.FourInfoTag);
            dto.FourInfoLength = reader.Length;
            dto.FourInfoHash = reader.Value;

            await reader.ReadTriple(dto.SignatureTag);
            dto.SignatureLength = reader.Length;
            dto.SignatureData = reader.Value;

            return dto;
        }

        /// <summary>
        /// Concatenates tag, length and value of the DF 31 element, then of the DF 32 element, and
        /// hashes that with SHA-256; the outer FF 30 header and the DF 33 signature element are
        /// left out, so the 32-byte digest covers only the inner bytes read before the signature.
        /// </summary>
        public byte[] GetSHA256Hash()
        {
            List<byte> l = new List<byte>();
            l.AddRange(DataTag);
            l.AddRange(DataLength);
            l.AddRange(Data);
            l.AddRange(FourInfoTag);
            l.AddRange(FourInfoLength);
            l.AddRange(FourInfoHash);

            using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(l.ToArray());
            }
        }

        /// <summary>
        /// BitConverter.ToString throws on a null array, so this relies on every property having
        /// been set by ReadFromCard.
        /// </summary>
        public override string ToString()
        {
            return "全体タグ=" + BitConverter.ToString(Tag)
                + ", 全体長さ=" + BitConverter.ToString(Length)
                + ", データタグ=" + BitConverter.ToString(DataTag)
                + ", データ長さ=" + BitConverter.ToString(DataLength)
                + ", データ=" + BitConverter.ToString(Data)
                + ", 4情報タグ=" + BitConverter.ToString(FourInfoTag)
                + ", 4情報長さ=" + BitConverter.ToString(FourInfoLength)
                + ", 4情報ハッシュ=" + BitConverter.ToString(FourInfoHash)
                + ", 署名タグ=" + BitConverter.ToString(SignatureTag)
                + ", 署名長さ=" + BitConverter.ToString(SignatureLength)
                + ", 署名データ=" + BitConverter.ToString(SignatureData);
        }
    }
}
