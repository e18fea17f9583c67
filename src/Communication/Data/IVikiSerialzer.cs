/*
 * Copies a VIKI structure into a byte buffer at an offset and reads it back.
 */
namespace Quarolia.Communication.Data
{
    /// <summary>
    /// VIKI结构的序列化接口
    /// </summary>
    public interface IVikiSerialzer
    {
        void ConvertTo(out byte[] destBuff);

        void ConvertTo(ref byte[] destBuff, int destPos);

        void ConvertFrom(byte[] sourceBuff, int fromPos);
    }
}
