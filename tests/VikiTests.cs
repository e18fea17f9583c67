using System.Collections.Generic;
using Quarolia.Communication.Data;
using Xunit;

namespace Quarolia.Tests
{
    public class VikiTests
    {
        [Fact]
        public void HeaderRoundTripKeepsTheBytePattern()
        {
            var buff = new byte[18];
            for (int i = 0; i < buff.Length; i++) buff[i] = (byte)i;
            var vh = new VIKI_HEADER_EX(buff);
            byte[] outBuff;
            vh.ConvertTo(out outBuff);
            Assert.Equal(buff, outBuff);
            Assert.Equal(0x0504, vh.Header.messageSize);
            Assert.Equal(0x0F0E, vh.Header.digestValue);
            Assert.Equal(16, vh.App.AppId);
        }
    }
}
