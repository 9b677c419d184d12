/*
 * Plain data types for an interface board. One identifies a board. One holds a single I2C read or
 * write transfer with a buffer capped at 255 bytes. One packs an LF telegram into a bit array, and
 * one holds board configuration and calibration values. Each LF frame constructor first adds up
 * the chips for preamble, optional sync pattern and Manchester-coded payload, then allocates the
 * byte array once. It then writes every chip MSB-first through one running counter, so the three
 * sections follow each other with no gaps.
 */
using System;

namespace SP49_InterfaceBoard_Library {
	/// <summary>
	/// Public fields with no checks; ToString joins Product, SerialNumber and FWVersion into one
	/// display line, and it does not use the two path fields.
	/// </summary>
	public class SP49_InterfaceBoard_Descriptor {
		public ulong SerialNumber;
		public string Product;
		public string DevicePath;
		public string DevicePath_CurMeas;
		public string FWVersion;

		public override string ToString() {
			// X16 always gives sixteen hex digits with leading zeros, so SerialNumber 0x1234 shows
			// as "SN=0x0000000000001234".
			return Product + " (SN=0x" + SerialNumber.ToString("X16") + "), FWVers. " + FWVersion;
		}

	}

	public class SP49_InterfaceBoard_I2CFrame {

		private bool _IsRead;
		private byte _NumbytesToTransmit;
		private ushort _DelayAfterCommand100us;
		private byte[] _TransmitBuffer;
		private bool _IsError;

		/// <summary>
		/// For a read, Payload is ignored and the buffer is NumbytesToRead zero bytes. For a write,
		/// NumbytesToRead is ignored and the payload is cut to 255 bytes so its length fits the
		/// byte count; a null payload gives an empty write of zero bytes.
		/// </summary>
		public SP49_InterfaceBoard_I2CFrame(bool IsRead, byte NumbytesToRead, byte[] Payload = null, ushort DelayAfterCommand100us = 0) {
			_IsRead = IsRead;
			if (IsRead) { // i.i. master should read ...
				_NumbytesToTransmit = NumbytesToRead;
				_TransmitBuffer = new byte[_NumbytesToTransmit];
			} else { // ... or write
				if (Payload != null) {
					_TransmitBuffer = new byte[(Payload.Length > 255 ? 255 : Payload.Length)];
				} else {
					_TransmitBuffer = new byte[0];
				}
				_NumbytesToTransmit = (byte)_TransmitBuffer.Length;
			}

			// copy payload into buffer
			for (int i = 0; i < _TransmitBuffer.Length; i++) {
				// For writes the buffer is never longer than Payload, so every index taken here
				// exists in Payload; read buffers are left all zeros.
				if (!IsRead && (Payload != null) && (Payload.Length >= i)) {
					_TransmitBuffer[i] = Payload[i];
				} else {
					_TransmitBuffer[i] = 0x00;
				}
			}

			_DelayAfterCommand100us = DelayAfterCommand100us;
			_IsError = false;
		}

		public bool IsRead {
			get {
				return _IsRead;
			}
		}

		public byte NumbytesToTransmit {
			get {
				return _NumbytesToTransmit;
			}
		}

		public byte[] TransmitBuffer {
			get {
				return _TransmitBuffer;
			}
		}

		public ushort DelayAfterCommand100us {
			get {
				return _DelayAfterCommand100us;
			}
		}

		/// <summary>
		/// Starts false from the constructor; the setter lets code outside this class mark the
		/// frame.
		/// </summary>
		public bool IsError {
			get {
				return _IsError;
			}
			set {
				_IsError = value;
			}
		}

	}

	public class SP49_InterfaceBoard_LFFrame {

		private ushort _LFTelegramBaudrate;
		private byte[] _LFTelegramChips;
		private uint _LFTelegramNumChips;

		/// <summary>
		/// Preamble chips are ceil(ms / 1000 * baud * 2), raised to the next even number. For
		/// example, 1.1 ms at 3900 baud gives 8.58, which rounds up to 9 and is then raised to 10.
		/// A zero or negative duration gives no preamble.
		/// </summary>
		public SP49_InterfaceBoard_LFFrame(ushort LFTelegramBaudrate, double PreambleDurationMs, bool AddSyncPattern, byte[] PayloadBytes, bool IsInvertedManchester) {

			_LFTelegramBaudrate = LFTelegramBaudrate;

			// allocate memory 
			int PreambleNumChips = 0;
			if (PreambleDurationMs > 0.0) {
				PreambleNumChips = (int)Math.Ceiling((PreambleDurationMs / 1000.0) * LFTelegramBaudrate * 2.0);
				if (PreambleNumChips % 2 != 0) {
					PreambleNumChips++; // Preamble must be even (otherwise we are not completely manchester-coding compatible anymore!)
				}
			}
			int NumSyncPatternChips = 0;
			if (AddSyncPattern) {
				NumSyncPatternChips = 18;
			}
			int NumPayloadChips = 0;
			if (PayloadBytes != null) {
				NumPayloadChips = PayloadBytes.Length * 8 * 2;
			}
			// The array holds ceil(chips / 8) bytes. For example, 10 preamble chips, 18 sync chips
			// and one payload byte (16 chips) make 44 chips and 6 bytes; the 4 unused low bits of
			// the last byte stay zero.
			_LFTelegramChips = new byte[(int)Math.Ceiling((PreambleNumChips + NumSyncPatternChips + NumPayloadChips) / 8.0)];

			int ChipCounter = 0;

			// if Preamble shall be added ...
			byte PreambleChip = 1;
			// The preamble alternates 1,0,1,0 starting with 1, and because its length is even it
			// always ends on 0.
			for (int i = 0; i < PreambleNumChips; i++) {

				int ByteIndex = ChipCounter / 8;
				int BitInByteIndex = ChipCounter % 8;

				// Chip n goes to byte n / 8, bit 7 - (n % 8), so chip 10 lands in byte 1 at bit 5.
				// The bit is cleared before the OR, so the result does not depend on what the byte
				// held before.
				_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
				_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (PreambleChip << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)

				PreambleChip = (byte)(PreambleChip ^ 1);
				ChipCounter++;
			}


			// if Sync-Pattern shall be added ...
			if (AddSyncPattern) {

				// The fixed 18-chip pattern is written exactly as listed, whatever
				// IsInvertedManchester says.
				byte[] ManchesterSyncPattern = new byte[18] { 1, 1, 1, 0, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 0, 1, 0 };

				for (int i = 0; i < ManchesterSyncPattern.Length; i++) {

					int ByteIndex = ChipCounter / 8;
					int BitInByteIndex = ChipCounter % 8;

					_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
					_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (ManchesterSyncPattern[i] << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)

					ChipCounter++;
				}
			}

			// add payload in interleaved manner ...
			if (PayloadBytes != null) {
				for (int i = 0; i < PayloadBytes.Length; i++) {

					byte PayloadByte = PayloadBytes[i];

					byte[] ManchesterChips = new byte[16];

					// Bits are taken MSB first and each one becomes two chips: normally 1 gives
					// 0,1 and 0 gives 1,0, and inverted Manchester swaps the pair. For example,
					// the top two bits of 0xA0 (1, 0) give chips 0,1,1,0.
					for (int j = 0; j < 8; j++) {
						if ((PayloadByte & (1 << (7 - j))) != 0x00) {
							if (IsInvertedManchester) {
								ManchesterChips[j * 2 + 0] = 1;
								ManchesterChips[j * 2 + 1] = 0;
							} else {
								ManchesterChips[j * 2 + 0] = 0;
								ManchesterChips[j * 2 + 1] = 1;
							}
						} else {
							if (IsInvertedManchester) {
								ManchesterChips[j * 2 + 0] = 0;
								ManchesterChips[j * 2 + 1] = 1;
							} else {
								ManchesterChips[j * 2 + 0] = 1;
								ManchesterChips[j * 2 + 1] = 0;
							}
						}
					}

					for (int j = 0; j < 16; j++) {

						int ByteIndex = ChipCounter / 8;
						int BitInByteIndex = ChipCounter % 8;

						_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
						_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (ManchesterChips[j] << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)

						ChipCounter++;
					}
				}
			}

			// Counts preamble, sync and payload chips together.
			_LFTelegramNumChips = (uint)ChipCounter;

		}

		/// <summary>
		/// Same layout as the byte constructor, but each bool becomes exactly two chips. The
		/// payload can therefore be any number of bits and need not be a whole number of bytes.
		/// </summary>
		public SP49_InterfaceBoard_LFFrame(ushort LFTelegramBaudrate, double PreambleDurationMs, bool AddSyncPattern, bool[] PayloadBits, bool IsInvertedManchester) {

			_LFTelegramBaudrate = LFTelegramBaudrate;

			// allocate memory 
			int PreambleNumChips = 0;
			if (PreambleDurationMs > 0.0) {
				PreambleNumChips = (int)Math.Ceiling((PreambleDurationMs / 1000.0) * LFTelegramBaudrate * 2.0);
				if (PreambleNumChips % 2 != 0) {
					PreambleNumChips++; // Preamble must be even (otherwise we are not completely manchester-coding compatible anymore!)
				}
			}

			// The pattern is declared before the sizing step so that its length gives the sync
			// chip count used for allocation.
			byte[] ManchesterSyncPattern = new byte[18] { 1, 1, 1, 0, 0, 0, 1, 0, 1, 1, 0, 0, 1, 1, 0, 0, 1, 0 };
			int NumSyncPatternChips = 0;
			if (AddSyncPattern) {
				NumSyncPatternChips = ManchesterSyncPattern.Length;
			}

			int NumPayloadChips = 0;
			if (PayloadBits != null) {
				NumPayloadChips = PayloadBits.Length * 2;
			}

			_LFTelegramChips = new byte[(int)Math.Ceiling((PreambleNumChips + NumSyncPatternChips + NumPayloadChips) / 8.0)];
			int ChipCounter = 0;

			// if Preamble shall be added ...
			byte PreambleChip = 1;
			for (int i = 0; i < PreambleNumChips; i++) {

				int ByteIndex = ChipCounter / 8;
				int BitInByteIndex = ChipCounter % 8;

				_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
				_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (PreambleChip << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)

				PreambleChip = (byte)(PreambleChip ^ 1);
				ChipCounter++;
			}

			// if Sync-Pattern shall be added ...
			if (AddSyncPattern) {

				for (int i = 0; i < ManchesterSyncPattern.Length; i++) {

					int ByteIndex = ChipCounter / 8;
					int BitInByteIndex = ChipCounter % 8;

					_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
					_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (ManchesterSyncPattern[i] << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)

					ChipCounter++;
				}
			}

			// add payload in interleaved manner ...
			if (PayloadBits != null) {
				for (int i = 0; i < PayloadBits.Length; i++) {

					byte PayloadBit = PayloadBits[i] ? (byte)1 : (byte)0;

					byte[] ManchesterChips = new byte[2];

					if ((PayloadBit & 0x01) != 0x00) {
						if (IsInvertedManchester) {
							ManchesterChips[0] = 1;
							ManchesterChips[1] = 0;
						} else {
							ManchesterChips[0] = 0;
							ManchesterChips[1] = 1;
						}
					} else {
						if (IsInvertedManchester) {
							ManchesterChips[0] = 0;
							ManchesterChips[1] = 1;
						} else {
							ManchesterChips[0] = 1;
							ManchesterChips[1] = 0;
						}
					}

					for (int j = 0; j < 2; j++) {

						int ByteIndex = ChipCounter / 8;
						int BitInByteIndex = ChipCounter % 8;
					
						_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] & ~(1 << (7 - BitInByteIndex))); // set bit to zero (i.e. 0)
						_LFTelegramChips[ByteIndex] = (byte)(_LFTelegramChips[ByteIndex] | (ManchesterChips[j] << ((7 - BitInByteIndex)))); // OR bit with previously determined bit value (i.e. 0 or 1)
						ChipCounter++;
					}
				}
			}

			// This is the exact number of chips written, which can be less than eight times the
			// array length; the padding bits in the last byte are not part of the telegram.
			_LFTelegramNumChips = (uint)ChipCounter;

		}

		/// <summary>
		/// Each payload bit is two chips, so the chip rate is twice the baud rate. The ushort cast
		/// wraps above 32767 baud: 40000 * 2 = 80000 becomes 14464.
		/// </summary>
		public ushort LFTelegramChipRate {
			get {
				return (ushort)(_LFTelegramBaudrate * 2);
			}
		}

		public byte[] LFTelegramChips {
			get {
				return _LFTelegramChips;
			}
		}

		public uint LFTelegramNumChips {
			get {
				return _LFTelegramNumChips;
			}
		}

	}

	/// <summary>
	/// Only public fields and no logic: firmware and hardware version strings, a serial number,
	/// whether the factory default configuration is valid, four PP states after DUT reset, and
	/// offset and gain pairs for the DAC, ADC, current measurement and VDUT channels.
	/// </summary>
	public class SP49_InterfaceBoard_BoardConfiguration {
	
		public string CurFWVersion;
		public bool FactoryDefaultConfigurationValid;
		public string CurHWVersion;
		public UInt64 SerialNumber;
		public double DAC0_Offset;
		public double DAC1_Offset;
		public double DAC0_Gain;
		public double DAC1_Gain;
		public bool PP0StateAfterDUTReset;
		public bool PP1StateAfterDUTReset;
		public bool PP2StateAfterDUTReset;
		public bool PP3StateAfterDUTReset;
		public double ADCChx0ExtRefOffset;
		public double ADCChx0IntRefOffset;
		public double ADCChx0IntGain;
		public double ADCChx0ExtGain;
		public double ADCChx1ExtRefOffset;
		public double ADCChx1IntRefOffset;
		public double ADCChx1IntGain;
		public double ADCChx1ExtGain;
		public double ADCCurMeas_Ch00_Offset;
		public double ADCCurMeas_Ch01_Offset;
		public double ADCCurMeas_Ch00_Gain;
		public double ADCCurMeas_Ch01_Gain;
		public double ADCCurMeas_VdutSensitivity;
		public double VDUT_Gain;
		public double VDut_Offset;
	}

}
