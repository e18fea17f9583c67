/*
 * Byte-sized VIKI application type codes, with a single member.
 */
namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI应用类型
    /// </summary>
    public enum VikiAppTypeConst : byte
    {
        zendetoMessageGenerator = 0x01,
    }
}
