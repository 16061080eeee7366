/*
 * Holds one nested tag-length-value record read from a smart card connection: an outer element
 * tagged FF 20 followed by five inner elements tagged DF 21 to DF 25 for DF, name, address,
 * birthday and sex. The only way to build an instance is the static ReadFromCard, which drives a
 * TLVReader over the connection and copies its Length and Value after each read. ToString renders
 * every tag, length and value as hex.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF.dto
{
    public class FourInfoDTO
    {
        /// <summary>
        /// Tags are fixed constants handed to the reader; lengths and values are filled in only by
        /// ReadFromCard.
        /// </summary>
        public byte[] Tag { get; } = { 0xFF, 0x20 };
        public byte[] Length { get; private set; }

        public byte[] DFTag { get; } = { 0xDF, 0x21 };
        public byte[] DFLength { get; private set; }
        public byte[] DF { get; private set; }

        public byte[] NameTag { get; } = { 0xDF, 0x22 };
        public byte[] NameLength { get; private set; }
        public byte[] Name { get; private set; }

        public byte[] AddressTag { get; } = { 0xDF, 0x23 };
        public byte[] AddressLength { get; private set; }
        public byte[] Address { get; private set; }

        public byte[] BirthdayTag { get; } = { 0xDF, 0x24 };
        public byte[] BirthdayLength { get; private set; }
        public byte[] Birthday { get; private set; }

        public byte[] SexTag { get; } = { 0xDF, 0x25 };
        public byte[] SexLength { get; private set; }
        public byte[] Sex { get; private set; }

        /// <summary>
        /// Private so that instances come only from ReadFromCard, where every length and value
        /// property is set.
        /// </summary>
        private FourInfoDTO()
        {
        }

        public static async Task<FourInfoDTO> ReadFromCard(SmartCardConnection connection)
        {
            SmartCardUtils.TLVReader reader = new SmartCardUtils.TLVReader(connection);
            FourInfoDTO dto = new FourInfoDTO();

            // The outer element goes through ReadPair and only its Length is kept; the inner
            // elements follow through ReadTriple, each result copied from the reader right after
            // its own call, in the order DF, name, address, birthday, sex.
            await reader.ReadPair(dto.Tag);
            dto.Length = reader.Length;

            await reader.ReadTriple(dto.DFTag);
            dto.DFLength = reader.Length;
            dto.DF = reader.Value;

            await reader.ReadTriple(dto.NameTag);
            dto.NameLength = reader.Length;
            dto.Name = reader.Value;

            await reader.ReadTriple(dto.AddressTag);
            dto.AddressLength = reader.Length;
            dto.Address = reader.Value;

            await reader.ReadTriple(dto.BirthdayTag);
            dto.BirthdayLength = reader.Length;
            dto.Birthday = reader.Value;

            await reader.ReadTriple(dto.SexTag);
            dto.SexLength = reader.Length;
            dto.Sex = reader.Value;

            return dto;
        }

        /// <summary>
        /// Each array becomes hyphen-separated hex, for example the outer tag gives FF-20;
        /// BitConverter.ToString throws on a null array, so this needs an instance from
        /// ReadFromCard.
        /// </summary>
        public override string ToString()
        {
            return "全体タグ=" + BitConverter.ToString(Tag)
                + ", 全体長さ=" + BitConverter.ToString(Length)
                + ", DFタグ=" + BitConverter.ToString(DFTag)
                + ", DF長さ=" + BitConverter.ToString(DFLength)
                + ", DF=" + BitConverter.ToString(DF)
                + ", 氏名タグ=" + BitConverter.ToString(NameTag)
                + ", 氏名長さ=" + BitConverter.ToString(NameLength)
                + ", 氏名=" + BitConverter.ToString(Name)
                + ", 住所タグ=" + BitConverter.ToString(AddressTag)
                + ", 住所長さ=" + BitConverter.ToString(AddressLength)
                + ", 住所=" + BitConverter.ToString(Address)
                + ", 生年月日タグ=" + BitConverter.ToString(BirthdayTag)
                + ", 生年月日長さ=" + BitConverter.ToString(BirthdayLength)
                + ", 生年月日=" + BitConverter.ToString(Birthday)
                + ", 性別タグ=" + BitConverter.ToString(SexTag)
                + ", 性別長さ=" + BitConverter.ToString(SexLength)
                + ", 性別=" + BitConverter.ToString(Sex);
        }
    }
}
