/*
 * Byte-backed enum of further class byte values, named by secure messaging option.
 */
namespace Iso7816
{
    public enum ClaXx : byte {
        NoSmOrNoSmIndication = 0x00,
        ProprietarySmFormat = 0x01,
        SecureMessageNoHeaderSM = 0x10,
        SecureMessage1p6 = 0x11,
    }
}
