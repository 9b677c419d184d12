using System;
using System.Linq;
using SP49_InterfaceBoard_Library;

namespace SP49_InterfaceBoard_Example {
	/// <summary>
	/// Shows the library's jobs on a few values: the board descriptor's text, I2C write and read
	/// frames, and an LF telegram built from bytes and from bits, normal and inverted.
	/// </summary>
	class Program {

		static void Main() {
			SP49_InterfaceBoard_Descriptor Descriptor = new SP49_InterfaceBoard_Descriptor();
			Descriptor.Product = "SP49 Interface Board";
			Descriptor.SerialNumber = 0x1234ABCD;
			Descriptor.FWVersion = "1.2.0";
			Console.WriteLine("Board: " + Descriptor);

			PrintI2CFrame("I2C write of 3 bytes", new SP49_InterfaceBoard_I2CFrame(false, 0, new byte[] { 0x10, 0x20, 0x30 }, 10));
			PrintI2CFrame("I2C write of 300 bytes", new SP49_InterfaceBoard_I2CFrame(false, 0, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray()));
			PrintI2CFrame("I2C write without payload", new SP49_InterfaceBoard_I2CFrame(false, 0));
			PrintI2CFrame("I2C read of 4 bytes", new SP49_InterfaceBoard_I2CFrame(true, 4, null, 5));

			// 1.4 ms at 3900 baud is 10.92 chips, rounded up to 11 and then to an even 12.
			byte[] PayloadBytes = { 0xC5, 0x3A };
			bool[] PayloadBits = PayloadBytes.SelectMany(b => Enumerable.Range(0, 8).Select(j => (b & (0x80 >> j)) != 0)).ToArray();
			foreach (bool IsInverted in new[] { false, true }) {
				string Coding = IsInverted ? "inverted" : "normal";
				PrintLFFrame("LF telegram from bytes C5 3A, " + Coding, new SP49_InterfaceBoard_LFFrame(3900, 1.4, true, PayloadBytes, IsInverted));
				PrintLFFrame("LF telegram from the same 16 bits, " + Coding, new SP49_InterfaceBoard_LFFrame(3900, 1.4, true, PayloadBits, IsInverted));
			}
		}

		static void PrintI2CFrame(string Title, SP49_InterfaceBoard_I2CFrame Frame) {
			string Bytes = BitConverter.ToString(Frame.TransmitBuffer.Take(8).ToArray()) + (Frame.TransmitBuffer.Length > 8 ? "-...-" + Frame.TransmitBuffer.Last().ToString("X2") : "");
			Console.WriteLine(Title + ": " + (Frame.IsRead ? "read" : "write") + ", " + Frame.NumbytesToTransmit + " bytes [" + Bytes + "], delay " + Frame.DelayAfterCommand100us * 100 + " us");
		}

		static void PrintLFFrame(string Title, SP49_InterfaceBoard_LFFrame Frame) {
			Console.WriteLine(Title + ": " + Frame.LFTelegramNumChips + " chips at " + Frame.LFTelegramChipRate + " chips/s: " + BitConverter.ToString(Frame.LFTelegramChips).Replace("-", " "));
		}

	}
}
