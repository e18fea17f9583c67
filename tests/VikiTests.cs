/*
 * Checks the Viki message format through its public helpers: VikiMaker builds a message, and
 * VikiParser or the VIKI_HEADER_EX constructor reads it back. The asserts pin down the 18-byte
 * header layout, the size field and the sequence counter. Items are compared through ConvertTo, so
 * round trips are judged byte for byte.
 */
using System.Collections.Generic;
using System.Linq;
using Quarolia.Communication.Data;
using Xunit;

namespace Quarolia.Tests
{
    public class VikiTests
    {
        [Fact]
        public void MadeListParsesBackToTheSameHeaderAndItems()
        {
            var items = new List<VikiBuffer>();
            for (int i = 0; i < 3; i++)
            {
                var item = new VikiBuffer();
                // Each item is loaded from 16 consecutive byte values (0 to 15, 16 to 31, 32 to
                // 47), so a misplaced or swapped item would show in the comparison.
                item.ConvertFrom(Enumerable.Range(i * 16, 16).Select(n => (byte)n).ToArray(), 0);
                items.Add(item);
            }

            byte[] message = VikiMaker.Make<VikiBuffer>(VikiMessageTypeConst.CodeSet_ControlMessage, VikiAppTypeConst.zendetoMessageGenerator, (byte)VikiMessageCommandCodeConst.SymbolOFF, items);

            var header = new VIKI_HEADER_EX();
            var parsed = new List<VikiBuffer>();
            VikiParser.Parse<VikiBuffer>(ref header, ref parsed, message, 0, message.Length);

            // Three 16-byte items after the 18-byte header give 18 + 48 = 66 bytes, and
            // messageSize holds that whole length.
            Assert.Equal(18 + 3 * 16, message.Length);
            Assert.Equal(VikiDefine.MagicValue, header.Header.magic);
            Assert.Equal(VikiDefine.ProtocolVer, header.Header.protocol);
            Assert.Equal((byte)VikiMessageTypeConst.CodeSet_ControlMessage, header.Header.messageType);
            Assert.Equal(message.Length, header.Header.messageSize);
            Assert.Equal((byte)VikiAppTypeConst.zendetoMessageGenerator, header.App.AppId);
            Assert.Equal((byte)VikiMessageCommandCodeConst.SymbolOFF, header.App.AppCmd);
            Assert.Equal(3, parsed.Count);
            for (int i = 0; i < 3; i++)
            {
                byte[] expected, actual;
                items[i].ConvertTo(out expected);
                parsed[i].ConvertTo(out actual);
                Assert.Equal(expected, actual);
            }
        }

        [Fact]
        public void MakeWithTailPutsTheTailAfterTheHeader()
        {
            var tail = new byte[] { 9, 8, 7 };
            // The raw tail is copied after the header, so messageSize is 18 + 3 = 21 and the bytes
            // from offset 18 onward equal the tail.
            byte[] message = VikiMaker.Make(VikiMessageTypeConst.UdpMessage, VikiAppTypeConst.zendetoMessageGenerator, 5, tail);

            var header = new VIKI_HEADER_EX(message);
            Assert.Equal(21, header.Header.messageSize);
            Assert.Equal(5, header.App.AppCmd);
            Assert.Equal(tail, message.Skip(18).ToArray());
        }

        [Fact]
        public void HeaderRoundTripKeepsTheBytePattern()
        {
            // Filling the header with bytes 0 to 17 shows where each field sits: messageSize is
            // read low byte first from bytes 4 and 5 as 0x0504, digestValue from bytes 14 and 15
            // as 0x0F0E, and AppId from byte 16.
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

        [Fact]
        public void SetSequenceNoNumbersTheCallersHeader()
        {
            var ex = new VIKI_HEADER_EX(VikiMessageTypeConst.UdpMessage);
            // An explicit number sets the inner Header's sequenceNo.
            ex.SetSequenceNo(7);
            Assert.Equal(7, ex.Header.sequenceNo);

            // Without an argument, both header types draw from one counter: the plain header's
            // call comes next and gets exactly one more, and the value drawn here is not 0.
            ex.SetSequenceNo();
            var plain = new VIKI_HEADER(VikiMessageTypeConst.UdpMessage);
            plain.SetSequenceNo();
            Assert.NotEqual(0, ex.Header.sequenceNo);
            Assert.Equal(ex.Header.sequenceNo + 1, plain.sequenceNo);
        }
    }
}
