/*
 * Checks the board library's value types without a board: the descriptor's text, how I2C frames
 * size and fill their buffers, and how LF telegrams are built. Every LF test uses 3900 baud, and
 * the ones with a payload share the two bytes in PayloadC53A. A full telegram's chip count is the
 * preamble, plus 18 sync chips, plus two chips for each payload bit.
 */
using System.Linq;
using SP49_InterfaceBoard_Library;
using Xunit;

namespace SP49DevBoardTests
{
    public class InterfaceBoardLibraryTests
    {
        /// <summary>
        /// The bit-based test unpacks these same bytes, so both LF constructors get the same input.
        /// </summary>
        static readonly byte[] PayloadC53A = { 0xC5, 0x3A };

        [Fact]
        public void DescriptorTextShowsProductSerialNumberAndFirmware()
        {
            SP49_InterfaceBoard_Descriptor Descriptor = new SP49_InterfaceBoard_Descriptor();
            Descriptor.Product = "SP49 Interface Board";
            Descriptor.SerialNumber = 0xDEADBEEF;
            Descriptor.FWVersion = "1.2.0";

            // The serial number is printed as 16 zero-padded hex digits, so a 32-bit value gets
            // eight leading zeros.
            Assert.Equal("SP49 Interface Board (SN=0x00000000DEADBEEF), FWVers. 1.2.0", Descriptor.ToString());
        }

        [Fact]
        public void WriteFrameCopiesThePayload()
        {
            byte[] Payload = { 0x10, 0x20, 0x30 };
            // The 9 given as read length does not count for a write: NumbytesToTransmit follows
            // the payload's 3 bytes.
            SP49_InterfaceBoard_I2CFrame Frame = new SP49_InterfaceBoard_I2CFrame(false, 9, Payload, 10);
            // Changing the caller's array after construction checks that the frame keeps its own
            // copy.
            Payload[0] = 0xFF;

            Assert.False(Frame.IsRead);
            Assert.Equal(3, Frame.NumbytesToTransmit);
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, Frame.TransmitBuffer);
            Assert.Equal(10, Frame.DelayAfterCommand100us);
        }

        [Fact]
        public void WriteFrameCutsPayloadsOver255Bytes()
        {
            byte[] Payload = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            SP49_InterfaceBoard_I2CFrame Frame = new SP49_InterfaceBoard_I2CFrame(false, 0, Payload);

            // 300 bytes are cut to the first 255 rather than wrapped or rejected.
            Assert.Equal(255, Frame.NumbytesToTransmit);
            Assert.Equal(Payload.Take(255), Frame.TransmitBuffer);
        }

        [Fact]
        public void WriteFrameWithoutPayloadIsEmpty()
        {
            SP49_InterfaceBoard_I2CFrame Frame = new SP49_InterfaceBoard_I2CFrame(false, 4);

            Assert.Equal(0, Frame.NumbytesToTransmit);
            // Assert.Empty throws on null, so a write without payload must still have an empty,
            // non-null buffer.
            Assert.Empty(Frame.TransmitBuffer);
        }

        [Fact]
        public void ReadFrameHasAZeroedBufferOfTheRequestedLength()
        {
            // For a read the given bytes are dropped: the buffer takes the requested length of 4
            // and is zeroed.
            SP49_InterfaceBoard_I2CFrame Frame = new SP49_InterfaceBoard_I2CFrame(true, 4, new byte[] { 1, 2, 3 }, 5);

            Assert.True(Frame.IsRead);
            Assert.Equal(4, Frame.NumbytesToTransmit);
            Assert.Equal(new byte[4], Frame.TransmitBuffer);
            Assert.Equal(5, Frame.DelayAfterCommand100us);
        }

        [Theory]
        // Preamble 1,0,... then the sync chips 111000101100110010, then each payload bit MSB first
        // as a chip pair, 1 as 01 and 0 as 10 (inverted: swapped), packed MSB first.
        [InlineData(false, new byte[] { 0xAA, 0xAE, 0x2C, 0xC9, 0x6A, 0x66, 0x95, 0x98 })]
        [InlineData(true, new byte[] { 0xAA, 0xAE, 0x2C, 0xCA, 0x95, 0x99, 0x6A, 0x64 })]
        public void TelegramFromBytesHasPreambleSyncAndManchesterPayload(bool IsInverted, byte[] ExpectedChips)
        {
            // 1.4 ms at 3900 baud is 10.92 chips: 11, rounded up to an even 12.
            SP49_InterfaceBoard_LFFrame Frame = new SP49_InterfaceBoard_LFFrame(3900, 1.4, true, PayloadC53A, IsInverted);

            // 12 preamble chips + 18 sync chips + 16 payload bits at 2 chips each = 62 chips.
            Assert.Equal(12u + 18 + 32, Frame.LFTelegramNumChips);
            // The chip rate is twice the baud rate, 2 * 3900 = 7800.
            Assert.Equal(7800, Frame.LFTelegramChipRate);
            // 62 chips packed eight to a byte need 8 bytes; the last byte holds the final 6 chips.
            Assert.Equal(ExpectedChips, Frame.LFTelegramChips);
        }

        [Theory]
        [InlineData(2.0, 16u)] // 15.6 chips, rounded up
        [InlineData(1.4, 12u)] // 10.92 chips, rounded up to 11, then to an even count
        [InlineData(0.0, 0u)]
        public void PreambleIsRoundedUpToAnEvenChipCount(double PreambleDurationMs, uint ExpectedChips)
        {
            // Without sync and without payload the telegram is the preamble alone, so its chip
            // count is the preamble length.
            SP49_InterfaceBoard_LFFrame Frame = new SP49_InterfaceBoard_LFFrame(3900, PreambleDurationMs, false, (byte[])null, false);

            Assert.Equal(ExpectedChips, Frame.LFTelegramNumChips);
            // Only whole preamble bytes are checked, 16 / 8 = 2 or 12 / 8 = 1; with 0 chips,
            // Take(0) checks nothing.
            Assert.All(Frame.LFTelegramChips.Take((int)ExpectedChips / 8), Chips => Assert.Equal(0xAA, Chips));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TelegramFromBitsEqualsTheOneFromTheSameBytes(bool IsInverted)
        {
            // Each byte is unpacked MSB first, bit 7 down to bit 0, the order the byte constructor
            // codes them in.
            bool[] PayloadBits = PayloadC53A.SelectMany(b => Enumerable.Range(0, 8).Select(j => (b & (0x80 >> j)) != 0)).ToArray();

            SP49_InterfaceBoard_LFFrame FromBytes = new SP49_InterfaceBoard_LFFrame(3900, 1.4, true, PayloadC53A, IsInverted);
            SP49_InterfaceBoard_LFFrame FromBits = new SP49_InterfaceBoard_LFFrame(3900, 1.4, true, PayloadBits, IsInverted);

            Assert.Equal(FromBytes.LFTelegramNumChips, FromBits.LFTelegramNumChips);
            Assert.Equal(FromBytes.LFTelegramChips, FromBits.LFTelegramChips);
        }
    }
}
