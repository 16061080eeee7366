/*
 * Walks BER-TLV elements in the card's currently selected file using READ BINARY commands. A byte
 * offset moves forward after each tag, length and value is read. ReadPair reads a tag and its
 * length and leaves the offset at the value, which lets a caller step into a constructed element;
 * ReadTriple also reads the value. Tag, Length and Value hold the raw bytes of the last element.
 * Calls must follow the file's element order, because the offset only moves forward.
 */
using MKPF;
using Pcsc;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;
using Windows.Storage.Streams;

namespace MKPF.SmartCardUtils
{
    public class TLVReader
    {
        private static readonly MKPFLogger logger = MKPFLogger.GetInstance();
        private readonly SmartCardConnection connection;

        /// <summary>
        /// Byte position from the start of the selected file. A new reader starts at 0.
        /// </summary>
        private int offset = 0;

        private byte[] tag;
        private byte[] length;
        private byte[] value;

        public byte[] Tag
        {
            get { return tag; }
        }

        public byte[] Length
        {
            get { return length; }
        }

        public byte[] Value
        {
            get { return value; }
        }


        /// <summary>
        /// このクラスのインスタンスを初期化します。
        /// </summary>
        public TLVReader(SmartCardConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// 2工程リード
        /// </summary>
        public async Task<int> ReadPair(byte[] acceptTag)
        {

            /* 2工程リード ---------------------- */

            // タグ長リード
            this.tag = await ReadCardElementsSimple(this.offset, acceptTag.Length);
            // The tag size is taken from acceptTag, so a two-byte tag such as FF 40 is read as
            // exactly two bytes before the comparison.
            this.offset += this.tag.Length;

            // 受け取ったTAGが適切かチェック
            if (!acceptTag.SequenceEqual(this.tag))
            {
                throw new MKPFException("読み込んだTAGの値が想定の値と一致しません。想定=" + BitConverter.ToString(acceptTag) + " 実際=" + BitConverter.ToString(tag), ResultCode.OTHER_ERROR);
            }

            // This peek does not advance the offset. The same byte is either reread as the start
            // of the 3-byte or 2-byte length or taken as the 1-byte length.
            byte[] one = await ReadCardElementsSimple(this.offset, 1);
            int valueLength;
            // 0x82 means two length bytes follow. For example, 82 01 F4 gives (0x01 << 8) + 0xF4 =
            // 500. Length keeps all three bytes so the original encoding can be rebuilt.
            if (one[0] == 0x82)
            {
                this.length = await ReadCardElementsSimple(this.offset, 3);
                this.offset += this.length.Length;
                valueLength = (this.length[1] << 8) + this.length[2];
            }
            // 0x81 means one length byte follows. For example, 81 C8 gives 200.
            else if (one[0] == 0x81)
            {
                this.length = await ReadCardElementsSimple(this.offset, 2);
                this.offset += this.length.Length;
                valueLength = this.length[1];
            }
            else
            {
                // Otherwise the peeked byte is the length itself; for example, 0x1E gives 30.
                this.length = new byte[1];
                this.length[0] = one[0];
                this.offset += this.length.Length;
                valueLength = this.length[0];
            }
            // Value is cleared so that after ReadPair it is null rather than the previous
            // element's value.
            this.value = null;
            return valueLength;
        }

        /// <summary>
        /// 3工程リード
        /// </summary>
        public async Task<int> ReadTriple(byte[] acceptTag)
        {
            // 2工程分リード
            int valueLength = await this.ReadPair(acceptTag);

            // 値リード
            this.value = await ReadCardElementsSimple(this.offset, valueLength);
            this.offset += this.value.Length;

            return valueLength;
        }

        /// <summary>
        /// カードから指定範囲のデータを取得します。
        /// </summary>
        /// <param name="offset">（先頭からの）位置</param>
        /// <param name="length">長さ</param>
        /// <returns>読み取った配列</returns>
        private async Task<byte[]> ReadCardElementsSimple(int offset, int length)
        {
            // Reads in chunks of at most 256 bytes. A remainder over 255 is sent as Le 0, which
            // ISO 7816 short APDUs treat as 256. For 600 bytes this reads 256 at offset, 256 at
            // offset+256, then 88 at offset+512.
            logger.Debug("バイナリデータ読み出し");
            byte[] data = new byte[length];
            ushort readCnt = 0;
            while (readCnt < length)
            {
                // 残りサイズ
                int rest = length - readCnt;
                // ファイルのサイズを超えると処理が終わるのでGW固定
                if (rest > 0xFF)
                {
                    rest = 0;
                }
                var response = await this.connection.TransceiveAsync(new CommandReadBinary(((ushort)(offset + readCnt)), (byte)rest));
                // 失敗の場合はE_TIMEOUTを返却する
                if (!response.Succeeded)
                {
                    string message = string.Format("バイナリデータ読み出しに失敗={0}", response);
                    logger.Error(message);
                    // Any failing status word becomes an MKPFException carrying E_TIMEOUT as its
                    // result code.
                    throw new MKPFException(message, ApStatus.E_TIMEOUT);
                }
                // Each chunk is copied at readCnt, its position within the result array. On the
                // card, the same chunk starts at offset plus readCnt.
                Array.Copy(response.ResponseData, 0, data, readCnt, response.ResponseData.Length);
                readCnt += (ushort)(rest != 0 ? rest : 256);
            }
            return data;
        }
    }
}
