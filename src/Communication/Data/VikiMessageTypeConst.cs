/*
 * Byte-sized VIKI message types: 0x01 UdpMessage and 0x02 CodeSet_ControlMessage.
 */
namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI消息类型
    /// </summary>
    public enum VikiMessageTypeConst : byte
    {
        UdpMessage = 0x01,
        CodeSet_ControlMessage = 0x02,
    }
}
