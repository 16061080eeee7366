/*
 * Byte-backed names for command class byte values under ISO 7816.
 */
namespace Iso7816
{
    public enum Cla : byte
    {
        CompliantCmd0x = 0x00,
        AppCompliantCmdAx = 0xA0,
        ProprietaryCla8x = 0x80,
        ProprietaryCla9x = 0x90,
        ReservedForPts = 0xFF,
    }
}
