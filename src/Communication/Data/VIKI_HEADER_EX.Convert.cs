/*
 * Adds a one-argument ConvertFrom that reads from offset zero.
 */
namespace Quarolia.Communication.Data
{
    public partial struct VIKI_HEADER_EX
    {
        public void ConvertFrom(byte[] source)
        {
            this.ConvertFrom(source, 0);
        }
    }
}
