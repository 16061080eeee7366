/*
 * Adds TransceiveAsync to SmartCardConnection. It sends one APDU command and parses the card's
 * reply into the response type that the command names.
 */
using Iso7816;
using System;
using System.Threading.Tasks;
using Windows.Devices.SmartCards;

namespace MKPF
{
    public static class SmartCardConnectionExtension
    {
        private static readonly MKPFLogger logger = MKPFLogger.GetInstance();

        /// <summary>
        /// ApduCommandを発行します。
        /// </summary>
        public static async Task<ApduResponse> TransceiveAsync(this SmartCardConnection connection, ApduCommand apduCommand)
        {
            // The command picks its own response class. That class is built with its parameterless
            // constructor and then filled by ExtractResponse from the raw reply buffer.
            var response = Activator.CreateInstance(apduCommand.ApduResponseType) as ApduResponse;
            var resp = await connection.TransmitAsync(apduCommand.GetBuffer());
            response.ExtractResponse(resp);
            logger.Debug(string.Format("SW1:{0:x2} SW2:{1:x2} Success?:{2}",
                                        response.SW1, response.SW2, response.Succeeded));
            logger.Debug(" ResponseData:" + BitConverter.ToString(response.ResponseData));
            return response;
        }
    }
}
