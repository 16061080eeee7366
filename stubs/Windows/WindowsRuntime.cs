// Stand-in for the members of the Windows Runtime that the project calls, and no others. The one
// reader it lists holds the card of StandInCard.cs. Every async member returns an already completed
// task, so awaiting it never posts back to the caller's thread.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;
using Windows.Storage.Streams;

namespace Windows.Devices.Enumeration
{
    public class DeviceInformation
    {
        /// <summary>スマートカードリーダのデバイスインターフェースクラスです。</summary>
        private const string SmartCardReaderClass = "{DEEBE6AD-9E01-47E2-A3B2-A66AA2C036C9}";

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Lists the stand-in reader for a filter on the smart card reader class, nothing for another.
        /// </summary>
        public static Task<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            var devices = new List<DeviceInformation>();
            if (aqsFilter.IndexOf(SmartCardReaderClass, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                devices.Add(new DeviceInformation { Id = SmartCardReader.StandInReaderId, Name = SmartCardReader.StandInReaderName });
            }
            return Task.FromResult(new DeviceInformationCollection(devices));
        }
    }

    public class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        public DeviceInformationCollection(IList<DeviceInformation> list) : base(list)
        {
        }
    }
}

namespace Windows.Devices.SmartCards
{
    public class SmartCardReader
    {
        internal const string StandInReaderId = @"\\?\STANDIN#SMARTCARDREADER#0";
        internal const string StandInReaderName = "Stand-in IC Card Reader 0";

        /// <summary>
        /// The card file's path; by default the file shipped beside this assembly.
        /// </summary>
        internal static string CardFile
        {
            get
            {
                return Environment.GetEnvironmentVariable("MKPF_CARD_FILE")
                    ?? Path.Combine(Path.GetDirectoryName(typeof(SmartCardReader).Assembly.Location), "card.txt");
            }
        }

        public string Name
        {
            get { return StandInReaderName; }
        }

        public static Task<SmartCardReader> FromIdAsync(string deviceId)
        {
            return Task.FromResult(deviceId == StandInReaderId ? new SmartCardReader() : null);
        }

        /// <summary>
        /// The card is in the reader while its card file exists.
        /// </summary>
        public Task<IReadOnlyList<SmartCard>> FindAllCardsAsync()
        {
            var cards = new List<SmartCard>();
            string path = CardFile;
            if (File.Exists(path))
            {
                cards.Add(new SmartCard(path));
            }
            return Task.FromResult<IReadOnlyList<SmartCard>>(cards);
        }
    }

    public class SmartCard
    {
        private readonly string cardFile;

        internal SmartCard(string cardFile)
        {
            this.cardFile = cardFile;
        }

        public Task<SmartCardConnection> ConnectAsync()
        {
            return Task.FromResult(new SmartCardConnection(new StandInCard(cardFile)));
        }
    }

    public class SmartCardConnection : IDisposable
    {
        private readonly StandInCard card;

        internal SmartCardConnection(StandInCard card)
        {
            this.card = card;
        }

        public Task<IBuffer> TransmitAsync(IBuffer command)
        {
            return Task.FromResult<IBuffer>(new ByteBuffer(card.Transmit(((ByteBuffer)command).Bytes)));
        }

        public void Dispose()
        {
        }
    }
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>
        /// True for a type that this stand-in holds.
        /// </summary>
        public static bool IsTypePresent(string typeName)
        {
            return typeof(ApiInformation).Assembly.GetType(typeName) != null;
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    internal class ByteBuffer : IBuffer
    {
        internal byte[] Bytes { get; private set; }

        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static IBuffer CreateFromByteArray(byte[] value)
        {
            return new ByteBuffer((byte[])value.Clone());
        }

        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((ByteBuffer)buffer).Bytes.Clone();
        }
    }
}
