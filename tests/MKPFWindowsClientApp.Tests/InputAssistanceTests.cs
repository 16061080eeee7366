using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClientHost;
using MKPF;
using MKPF.dto;
using Pcsc;
using Windows.Devices.Enumeration;
using Windows.Devices.SmartCards;
using Xunit;

namespace MKPFWindowsClientApp.Tests
{
    /// <summary>
    /// Reads the stand-in card through the project's own code. Each test works on its own copy of the
    /// shipped card file (PIN 1234, three tries left).
    /// </summary>
    public class InputAssistanceTests : IDisposable
    {
        private const string RandomNum = "0123456789ABCDEF0123456789ABCDEF";

        private readonly string cardFile = Path.GetTempFileName();

        public InputAssistanceTests()
        {
            // GetTempFileName has already created the file, so the copy must be allowed to
            // overwrite it.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(SmartCard).Assembly.Location), "card.txt"), cardFile, true);
            Environment.SetEnvironmentVariable("MKPF_CARD_FILE", cardFile);
        }

        public void Dispose()
        {
            // Clearing the variable makes later code fall back to the card.txt beside the
            // assembly.
            Environment.SetEnvironmentVariable("MKPF_CARD_FILE", null);
            File.Delete(cardFile);
        }

        private static Task<Basic4InfoDTO> Read(string password)
        {
            return new MKCYInputAssistanceAPLib().Read4Information(password, RandomNum);
        }

        private static async Task<SmartCardConnection> Connect()
        {
            var devices = await DeviceInformation.FindAllAsync("System.Devices.InterfaceClassGuid:=\"{DEEBE6AD-9E01-47E2-A3B2-A66AA2C036C9}\"");
            var reader = await SmartCardReader.FromIdAsync(devices.Single().Id);
            var cards = await reader.FindAllCardsAsync();
            return await cards.Single().ConnectAsync();
        }

        [Fact]
        public async Task Read4Information_GoodPin_ReturnsVerifiedItemsAndHash()
        {
            var ret = await Read("1234");

            Assert.Equal(ResultCode.SUCCESS, ret.Result);
            Assert.Equal("番号　花子", ret.Name);
            Assert.Equal("東京都千代田区霞が関一丁目１番１号", ret.Address);
            Assert.Equal("19850401", ret.Birthday);
            Assert.Equal("2", ret.Sex);
            // AuthCert is hex, two characters per byte; turning it back into DER bytes and loading
            // it proves it is the whole certificate from file 000A.
            var cert = new X509Certificate2(Enumerable.Range(0, ret.AuthCert.Length / 2)
                .Select(i => Convert.ToByte(ret.AuthCert.Substring(i * 2, 2), 16)).ToArray());
            Assert.Contains("Stand-in user authentication certificate", cert.Subject);
            Assert.Equal(ret.AuthCert.ToUpper(), ret.AuthCert);
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("YOUR_HMAC_KEY_HERE")))
            {
                // The expected hash is an HMAC-SHA256 over the four items, the certificate hex and
                // RandomNum, in that order, written as uppercase hex without dashes.
                var target = ret.Name + ret.Address + ret.Birthday + ret.Sex + ret.AuthCert + RandomNum;
                var hash = BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(target))).Replace("-", "");
                Assert.Equal(hash, ret.Hash);
            }

            Assert.Equal("{\"result\":\"0\",\"name\":\"番号　花子\",\"address\":\"東京都千代田区霞が関一丁目１番１号\",\"birthday\":\"19850401\",\"sex\":\"2\",\"authCert\":\""
                + ret.AuthCert + "\",\"hash\":\"" + ret.Hash + "\"}", HostBridge.SerializeJson(ret));
        }

        [Fact]
        public async Task Read4Information_SecondCallOnOneInstance_ReadsAgain()
        {
            // The first result is ignored; the test only shows that a second call on the same
            // instance can connect and read again.
            var lib = new MKCYInputAssistanceAPLib();
            await lib.Read4Information("1234", RandomNum);

            Assert.Equal(ResultCode.SUCCESS, (await lib.Read4Information("1234", RandomNum)).Result);
        }

        [Fact]
        public async Task Read4Information_AddressOf128To255Bytes_ReadsItWhole()
        {
            // 13 characters of 3 UTF-8 bytes each, repeated 5 times, give 195 bytes, so
            // StandInCard writes the address length in the 81 form; checking the birthdate after
            // it shows that the parser skipped the address by the right length.
            var address = string.Concat(Enumerable.Repeat("東京都千代田区霞が関一丁目", 5));
            File.WriteAllText(cardFile, File.ReadAllText(cardFile).Replace("東京都千代田区霞が関一丁目１番１号", address));

            var ret = await Read("1234");

            Assert.Equal(ResultCode.SUCCESS, ret.Result);
            Assert.Equal(address, ret.Address);
            Assert.Equal("19850401", ret.Birthday);
        }

        [Fact]
        public void PasswordForm_OkButton_ReturnsOkAndText()
        {
            using (var form = new MKCYInputAssistanceAPForm())
            {
                // ShowDialog returns only once the form closes, so filling the box and clicking
                // from Shown lets the test run without a user; an OK result shows that the click
                // closed the form with OK.
                form.Shown += (sender, e) =>
                {
                    form.txtPassword.Text = "1234";
                    ((Button)form.Controls["btnOK"]).PerformClick();
                };

                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal("1234", form.txtPassword.Text);
            }
        }

        [Fact]
        public async Task Read4Information_WrongPinThreeTimes_ThenLocked()
        {
            // The card's tries go 3, 2, 1, 0, and each wrong PIN gets 63 Cx, which maps to
            // E_PASSERR.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(ApStatus.E_PASSERR, (await Read("0000")).Result);
            }

            // The right PIN no longer opens a locked card.
            var ret = await Read("1234");
            // With no tries left, StandInCard answers 69 84 before comparing the PIN, and nothing
            // is read, so Name stays null.
            Assert.Equal(ApStatus.E_PASSLOCK, ret.Result);
            Assert.Null(ret.Name);
        }

        [Fact]
        public async Task Read4Information_NoCard_ReturnsTimeout()
        {
            // Without the card file, FindAllCardsAsync lists no card and the read ends in
            // E_TIMEOUT.
            File.Delete(cardFile);

            Assert.Equal(ApStatus.E_TIMEOUT, (await Read("1234")).Result);
        }

        [Fact]
        public async Task TLVReader_NoFileSelectedOrWrongTag_Throws()
        {
            using (var connection = await Connect())
            {
                await connection.TransceiveAsync(new CommandSelectInputAssistanceAP());
                // Only the AP is selected, so READ BINARY gets 69 86, which surfaces as E_TIMEOUT.
                var noFile = await Assert.ThrowsAsync<MKPFException>(() => APBasicInfoDTO.ReadFromCard(connection));
                Assert.Equal(ApStatus.E_TIMEOUT, noFile.ResultCode);

                await connection.TransceiveAsync(new CommandReadFourInfo());
                var wrongTag = await Assert.ThrowsAsync<MKPFException>(() => APBasicInfoDTO.ReadFromCard(connection));
                // After CommandReadFourInfo, the selected file starts with FF 20, the tag
                // StandInCard gives file 0002, while APBasicInfoDTO expects FF 40, so the read
                // fails with code 9 and both tags in the message.
                Assert.Equal("9", wrongTag.ResultCode);
                Assert.Contains("想定=FF-40 実際=FF-20", wrongTag.Message);
            }
        }
    }
}
