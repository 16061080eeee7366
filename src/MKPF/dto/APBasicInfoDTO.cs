/*
 * Reads the card's AP basic information. The outer FF40 element is read as a pair, so only its tag
 * and length are taken. The nested DF41 identifier and DF42 key ID elements are then read in that
 * order with the same TLVReader, whose offset carries from one read to the next. The private
 * constructor leaves ReadFromCard as the only way to get an instance, so each property is filled
 * once it returns.
 */
using System;
using System.Threading.Tasks;

namespace MKPF.dto
{
    /// <summary>
    /// 認証型券面用AP(JPKI内蔵個人番号カード)基本情報を持つクラスです。
    /// 
    /// （記載していない内容）
    /// 認証鍵有効期限情報、失敗カウンタ情報、認証鍵ステータス情報
    /// </summary>
    public class APBasicInfoDTO
    {
        /// <summary>
        /// AP基本情報
        /// </summary>
        public byte[] Tag { get; } = { 0xff, 0x40 };

        /// <summary>
        /// Tagの長さ
        /// </summary>
        public byte[] Length { get; private set; }

        /// <summary>
        /// APバージョン情報
        /// </summary>
        public byte[] APIdentifierInfoTag { get; } = { 0xdf, 0x41 };

        /// <summary>
        /// APバージョン情報の長さ
        /// </summary>
        public byte[] APIdentifierInfoLength { get; private set; }

        /// <summary>
        /// APバージョン情報の値
        /// </summary>
        public byte[] APIdentifierInfo { get; private set; }

        /// <summary>
        /// 鍵IDタグ
        /// </summary>
        public byte[] KeyIDTag { get; } = { 0xdf, 0x42 };

        /// <summary>
        /// 鍵IDタグの長さ
        /// </summary>
        public byte[] KeyIDLength { get; private set; }

        /// <summary>
        /// 鍵IDの値
        /// </summary>
        public byte[] KeyID { get; private set; }

        /// <summary>
        /// 固定長のコンストラクタです。
        /// </summary>
        private APBasicInfoDTO()
        {
        }

        /// <summary>
        /// カード情報からAP基本情報を作成します。
        /// </summary>
        public static async Task<APBasicInfoDTO> ReadFromCard(Windows.Devices.SmartCards.SmartCardConnection connection)
        {
            // A fresh reader starts at offset 0, so the FF40 element must begin the selected file.
            // ReadPair and ReadTriple throw MKPFException when the tag found differs from the one
            // expected.
            MKPF.SmartCardUtils.TLVReader reader = new MKPF.SmartCardUtils.TLVReader(connection);
            APBasicInfoDTO apBasicInfoDTO = new APBasicInfoDTO();
            // AP基本情報
            await reader.ReadPair(apBasicInfoDTO.Tag);
            // Only the outer length is kept and its value is not read, so the next read starts at
            // the first nested tag.
            apBasicInfoDTO.Length = reader.Length;

            // APバージョン情報をREAD
            await reader.ReadTriple(apBasicInfoDTO.APIdentifierInfoTag);
            apBasicInfoDTO.APIdentifierInfoLength = reader.Length;
            apBasicInfoDTO.APIdentifierInfo = reader.Value;
            // 鍵IDをREAD
            await reader.ReadTriple(apBasicInfoDTO.KeyIDTag);
            apBasicInfoDTO.KeyIDLength = reader.Length;
            apBasicInfoDTO.KeyID = reader.Value;
            return apBasicInfoDTO;
        }

        /// <summary>
        /// バージョンです。
        /// </summary>
        public byte[] APVersion
        {
            get {
                // 最初の1バイトがバージョン
                byte[] ret = new byte[1];
                // The first byte of the DF41 value is the version, so APVersion is a one-byte
                // array. An empty DF41 value makes Array.Copy throw.
                Array.Copy(this.APIdentifierInfo, 0, ret, 0, ret.Length);
                return ret;
            }
        }

        // システム用

        /// <summary>
        /// ToString メソッドです。
        /// </summary>
        public override string ToString()
        {
            // Each byte array is shown with BitConverter's hyphens, for example FF-40.
            return "全体タグ=" + BitConverter.ToString(this.Tag)
                + ", 全体長さ=" + BitConverter.ToString(this.Length)
                + ", AP識別情報タグ=" + BitConverter.ToString(this.APIdentifierInfoTag)
                + ", AP識別情報長さ=" + BitConverter.ToString(this.APIdentifierInfoLength)
                + ", AP識別情報=" + BitConverter.ToString(this.APIdentifierInfo)
                + ", 鍵IDタグ=" + BitConverter.ToString(this.KeyIDTag)
                + ", 鍵ID長さ=" + BitConverter.ToString(this.KeyIDLength)
                + ", 証明書検証用公開鍵_外部認証用_鍵ID=" + BitConverter.ToString(this.KeyID);
        }
    }
}
