/*
 * Splits a caller-supplied public key byte array into fixed-width fields and pairs it with a key
 * ID, with no card access. The constructor walks an offset through the key, copying each field in
 * declaration order; ToString prints every field as hex.
 */
using System;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    public class SWDataFileRecordDTO
    {
        /// <summary>
        /// Each array has a fixed size that sets how many bytes the constructor copies into it; the
        /// 32-byte KeyID array is replaced by the caller's keyId, whose length is not checked.
        /// </summary>
        public byte[] KeyID { get; } = new byte[32];
        public byte[] FixValue { get; } = new byte[6];
        public byte[] PublicKeyETag { get; } = new byte[1];
        public byte[] PublicKeyELength { get; } = new byte[1];
        public byte[] PublicKeyE { get; } = new byte[3];
        public byte[] PublicKeyNTag { get; } = new byte[1];
        public byte[] PublicKeyNLength { get; } = new byte[3];
        public byte[] PublicKeyN { get; } = new byte[256];
        
        public SWDataFileRecordDTO(byte[] keyId, byte[] publicKey)
        {
            //KeyIDを登録
            KeyID = keyId;
            // Offsets advance by each field width: fixed value at 0, E tag at 6, E length at 7, E
            // at 8, N tag at 11, N length at 12, N at 15; so publicKey needs at least 271 bytes or
            // Array.Copy throws ArgumentException, and any extra bytes are ignored.
            var offset = 0;

            //公開鍵の要素を登録
            Array.Copy(publicKey, offset, FixValue, 0, FixValue.Length);
            offset += FixValue.Length;
            Array.Copy(publicKey, offset, PublicKeyETag, 0, PublicKeyETag.Length);
            offset += PublicKeyETag.Length;
            Array.Copy(publicKey, offset, PublicKeyELength, 0, PublicKeyELength.Length);
            offset += PublicKeyELength.Length;
            Array.Copy(publicKey, offset, PublicKeyE, 0, PublicKeyE.Length);
            offset += PublicKeyE.Length;
            Array.Copy(publicKey, offset, PublicKeyNTag, 0, PublicKeyNTag.Length);
            offset += PublicKeyNTag.Length;
            Array.Copy(publicKey, offset, PublicKeyNLength, 0, PublicKeyNLength.Length);
            offset += PublicKeyNLength.Length;
            Array.Copy(publicKey, offset, PublicKeyN, 0, PublicKeyN.Length);
        }

        public override string ToString()
        {
            return "鍵ID=" + BitConverter.ToString(KeyID)
                + ", 固定値=" + BitConverter.ToString(FixValue)
                + ", 公開鍵Eタグ=" + BitConverter.ToString(PublicKeyETag)
                + ", 公開鍵E長さ=" + BitConverter.ToString(PublicKeyELength)
                + ", 公開鍵E=" + BitConverter.ToString(PublicKeyE)
                + ", 公開鍵Nタグ=" + BitConverter.ToString(PublicKeyNTag)
                + ", 公開鍵N長さ=" + BitConverter.ToString(PublicKeyNLength)
                + ", 公開鍵N=" + BitConverter.ToString(PublicKeyN);
        }
    }
}
