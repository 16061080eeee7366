/*
 * Reads the authentication certificate as one DER SEQUENCE element with tag 0x30 from the start of
 * the selected file, keeping its length bytes and its contents apart. GetAllDataHex joins them
 * back into the full encoded certificate as an uppercase hex string.
 */
using MKPF.SmartCardUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    /// <summary>
    /// 認証用証明書を持つクラスです。
    /// </summary>
    public class AuthCertDTO
    {
        /// <summary>
        ///  DERのタグ
        /// </summary>
        public byte[] Tag { get; } = { 0x30 };

        /// <summary>
        ///  総Lengthバイト
        /// </summary>
        public byte[] Length { get; private set; }

        /// <summary>
        /// データの列
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// 固定長のコンストラクタです。
        /// </summary>
        private AuthCertDTO()
        {
        }

        /// <summary>
        /// カード情報から認証用証明書を作成します。
        /// </summary>
        /// <param name="connection">コネクション</param>
        public static async Task<AuthCertDTO> ReadFromCard(SmartCardConnection connection)
        {
            // The new reader starts at offset 0. The length may be in short form or may use 0x81
            // or 0x82.
            TLVReader reader = new TLVReader(connection);
            AuthCertDTO authCertDTO = new AuthCertDTO();
            // Read
            await reader.ReadTriple(authCertDTO.Tag);
            authCertDTO.Length = reader.Length;
            authCertDTO.Data = reader.Value;
            return authCertDTO;
        }

        /// <summary>
        /// 全体のデータ部分のHEXを返します。
        /// </summary>
        /// <returns>HEX文字列</returns>
        public String GetAllDataHex()
        {
            // Rebuilds the exact DER bytes. With Length 82 01 F4 and 500 data bytes the result is
            // 504 bytes, printed as 1008 hex characters starting 308201F4.
            List<byte> list = new List<byte>();
            list.AddRange(this.Tag);
            list.AddRange(this.Length);
            list.AddRange(this.Data);
            // tostringでくっつけると-がくっつくので、ここでトリムして大文字で出力
            return BitConverter.ToString(list.ToArray()).ToUpper().Replace("-", "");
        }

        // システム用

        /// <summary>
        /// ToString。
        /// </summary>
        public override string ToString()
        {
            return "全体タグ=" + BitConverter.ToString(this.Tag)
                + ", 全体長さ=" + BitConverter.ToString(this.Length)
                + ", データ=" + BitConverter.ToString(this.Data)
                + ", ";
        }
    }
}
