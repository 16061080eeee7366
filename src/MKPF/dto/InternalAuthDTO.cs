/*
 * Reads an outer element tagged FF 50 from a smart card connection via TLVReader, then two inner
 * elements in order: a public key under DF 51 and signature data under DF 52. Besides hex display,
 * it computes a SHA-256 digest over the whole public key element and copies the E and N byte
 * ranges out of the key value at fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    public class InternalAuthDTO
    {
        public byte[] Tag { get; } = { 0xFF, 0x50 };
        public byte[] Length { get; private set; }

        public byte[] PublicKeyTag { get; } = { 0xDF, 0x51 };
        public byte[] PublicKeyLength { get; private set; }
        public byte[] PublicKey { get; private set; }

        public byte[] SignatureDataTag { get; } = { 0xDF, 0x52 };
        public byte[] SignatureDataLength { get; private set; }
        public byte[] SignatureData { get; private set; }

        private InternalAuthDTO()
        {
        }

        public static async Task<InternalAuthDTO> ReadFromCard(SmartCardConnection connection)
        {
            SmartCardUtils.TLVReader reader = new SmartCardUtils.TLVReader(connection);
            InternalAuthDTO dto = new InternalAuthDTO();

            // Only the outer Length is kept from ReadPair; each ReadTriple result is copied from
            // the reader before the next call.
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
        /// Hashes the whole inner public key element in the order tag, length, value, so the hashed
        /// bytes start with DF 51; the outer FF 50 header and the signature element are left out.
        /// </summary>
        public byte[] GetSHA256Hash()
        {
            List<byte> l = new List<byte>();
            l.AddRange(PublicKeyTag);
            l.AddRange(PublicKeyLength);
            l.AddRange(PublicKey);

            using (var sha256 = new System.Security.Cryptography.SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(l.ToArray());
            }
        }

        /// <summary>
        /// Returns a new 3-byte copy from offset 2 of PublicKey; Array.Copy throws
        /// ArgumentException if PublicKey holds fewer than 5 bytes.
        /// </summary>
        public byte[] PublicKeyE
        {
            get
            {
                var e = new byte[3];
                Array.Copy(PublicKey, 2, e, 0, e.Length);
                return e;
            }
        }

        /// <summary>
        /// Returns a new 256-byte copy starting at offset 9, so PublicKey must hold at least 265
        /// bytes (9 + 256) or Array.Copy throws ArgumentException.
        /// </summary>
        public byte[] PublicKeyN
        {
            get
            {
                var n = new byte[256];
                Array.Copy(PublicKey, 9, n, 0, n.Length);
                return n;
            }
        }

        public override string ToString()
        {
            return "全体タグ=" + BitConverter.ToString(Tag)
                + ", 全体長さ=" + BitConverter.ToString(Length)
                + ", 内部証明用公開鍵タグ=" + BitConverter.ToString(PublicKeyTag)
                + ", 内部証明用公開鍵長さ=" + BitConverter.ToString(PublicKeyLength)
                + ", 内部証明用公開鍵=" + BitConverter.ToString(PublicKey)
                + ", 署名データタグ=" + BitConverter.ToString(SignatureDataTag)
                + ", 署名データ長さ=" + BitConverter.ToString(SignatureDataLength)
                + ", 署名データ=" + BitConverter.ToString(SignatureData);
        }
    }
}
