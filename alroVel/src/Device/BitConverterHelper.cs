using System;
using System.Collections.Generic;

namespace alroVel.Device {
	public static class BitConverterHelper {
		public static byte ToUInt8( byte[] bytes, int startIndex ) {
			return bytes[startIndex];
		}

		public static ushort ToUInt16( byte[] bytes, int startIndex ) {
			return BitConverter.ToUInt16( bytes, startIndex );
		}

		public static uint ToUInt32( byte[] bytes, int startIndex ) {
			return BitConverter.ToUInt32( bytes, startIndex );
		}

		public static short ToInt16( byte[] bytes, int startIndex ) {
			return BitConverter.ToInt16( bytes, startIndex );
		}

		/// <summary>
		/// Converts lower 4 bits of byte to int number
		/// </summary>
		/// <param name="b">a byte</param>
		/// <returns>an int number</returns>
		public static int GetInt4Low( byte b ) {
			// The byte is promoted to int; shifting left 28 and then right arithmetically
			// sign-extends the low nibble. For example, 0x0F gives -1 and 0x07 gives 7.
			return ( ( b << 28 ) >> 28 );
		}

		/// <summary>
		/// Converts higher 4 bits of byte to int number
		/// </summary>
		/// <param name="b">a byte</param>
		/// <returns>an int number</returns>
		public static int GetInt4High( byte b ) {
			// Signed high nibble: 0xF0 gives -1 and 0x70 gives 7.
			return ( ( b << 24 ) >> 28 );
		}

		/// <summary>
		/// Converts lover 12 bits of two bytes to int number
		/// </summary>
		/// <param name="data">collection of bytes</param>
		/// <param name="startIndex">startIndex of the 2 byte part of the bytes collection</param>
		/// <returns></returns>
		public static int GetInt12Low( IList<byte> data, int startIndex ) {
			// Builds a signed 12-bit value from the high nibble of data[start+1] and the whole of
			// data[start], sign-extended through the arithmetic shift right by 20.
			return ( ( ( data[startIndex + 1] & 0xF0 ) << 24 ) | ( ( data[startIndex] << 20 ) ) ) >> 20;
		}

		/// <summary>
		/// Converts higher 12 bits of two bytes to int number
		/// </summary>
		/// <param name="data">collection of bytes</param>
		/// <param name="startIndex">startIndex of the 2 byte part of the bytes collection</param>
		/// <returns></returns>
		public static int GetInt12High( IList<byte> data, int startIndex ) {
			// Signed 12-bit value from all of data[start+1] and the low nibble of data[start]. For
			// example, bytes 0x0F, 0xFF give -1.
			return ( ( data[startIndex + 1] << 24 ) | ( ( data[startIndex] & 0xF ) << 20 ) ) >> 20;
		}
	}
}
