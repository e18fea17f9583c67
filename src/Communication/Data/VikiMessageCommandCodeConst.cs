/*
 * Byte-sized VIKI command codes, with a single member, 0x01.
 */
namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI应用指令码
    /// </summary>
    public enum VikiMessageCommandCodeConst : byte
    {
        SymbolOFF = 0x01,
    }
}
