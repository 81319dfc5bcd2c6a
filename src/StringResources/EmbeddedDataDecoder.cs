/*
 * Reads a short header from a stream and then optionally DES-decrypts and/or Deflate-decompresses
 * the rest, returning the resulting bytes. Decode skips three bytes and takes the bitwise
 * complement of the fourth as flags: bit value 2 selects decryption with an 8-byte IV and key read
 * from the stream, and bit value 8 selects decompression of either the decrypted data or the
 * stream itself. Both stages write into static MemoryStreams shared by every call, so
 * DecodeSynchronized serialises calls with a lock. When neither flag is set, the unread rest of
 * the stream is returned unchanged.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using System.Threading;

namespace StringResources {
	internal class EmbeddedDataDecoder {
		/// <summary>
		/// Lock object used by DecodeSynchronized to keep calls from sharing the static buffers at
		/// the same time.
		/// </summary>
		private static readonly object syncRoot;
		private static readonly int decryptBufferCapacity;
		private static readonly int inflateBufferCapacity;
		/// <summary>
		/// Created once in the static constructor and reused by each call, which rewinds Position
		/// to 0 before writing.
		/// </summary>
		private static readonly MemoryStream decryptBuffer;
		private static readonly MemoryStream inflateBuffer;
		private static readonly byte defaultMarker;

		static EmbeddedDataDecoder() {
			syncRoot = new object();
			decryptBufferCapacity = int.MaxValue;
			inflateBufferCapacity = int.MinValue;
			decryptBuffer = null;
			inflateBuffer = null;
			decryptBuffer = new MemoryStream(0);
			inflateBuffer = new MemoryStream(0);
		}

		private static string GetAssemblyName(Assembly assembly) {
			string name;
			int index;

			name = assembly.FullName;
			index = name.IndexOf(',');
			if (index >= 0) name = name.Substring(0, index);
			return name;
		}

		/// <summary>
		/// Returns the 8 token bytes in the order their hex digits appear in FullName, or null when
		/// the label is missing, the value starts with n, or parsing fails.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly) {
			string fullName;
			int index;
			string token;
			long value;
			byte[] bytes;

			try {
				fullName = assembly.FullName;
				index = fullName.IndexOf("PublicKeyToken=");
				if (index < 0) index = fullName.IndexOf("publickeytoken=");
				if (index < 0) return null;
				// Skips the 15 characters of the label itself so that the index points at the
				// first hex digit.
				index += 15;
				if (fullName[index] == 'n' || fullName[index] == 'N') return null;
				token = fullName.Substring(index, 16);
				value = long.Parse(token, System.Globalization.NumberStyles.HexNumber);
				bytes = BitConverter.GetBytes(value);
				// Reversing the output of GetBytes restores the written digit order on a
				// little-endian machine.
				Array.Reverse(bytes);
				return bytes;
			} catch {}
			return null;
		}

		internal static byte[] DecodeSynchronized(Stream stream) {
			object lockObject;
			Monitor.Enter(lockObject = syncRoot);
			byte[] result;
			try {
				result = Decode(97L, stream);
			} finally {
				Monitor.Exit(lockObject);
			}
			return result;
		}

		internal static byte[] TryDecode(long marker, Stream stream) {
			byte[] result;
			
			try {
				result = DecodeSynchronized(stream);
			} catch (HostProtectionException) {
				// Falls back to an unlocked call when acquiring the lock raises
				// HostProtectionException.
				result = Decode(97L, stream);
			}
			return result;
		}

		internal static byte[] Decode(long marker, Stream stream) {
			Stream source;
			MemoryStream result;
			int i;
			ushort flags;
			DESCryptoServiceProvider des;
			byte[] iv;
			byte[] key;
			bool keyIsEmpty;
			ICryptoTransform decryptor;
			int inputBlockSize;
			int outputBlockSize;
			byte[] outputBlock;
			byte[] inputBlock;
			int position, written;
			byte[] finalBlock;
			DeflateStream deflateStream;
			int chunkSize;
			int bytesRead;
			byte[] chunk;
			byte[] remaining;

			source = stream;
			result = null;
			// Discards the first three header bytes; only the fourth carries the flags.
			for (i = 1; i < 4; i++) {
				stream.ReadByte();
			}
			flags = (ushort)stream.ReadByte();
			// The byte is complemented, so at end of stream ReadByte's -1 becomes 0xFFFF and then
			// 0, selecting neither stage.
			flags = (ushort)~flags;

			if ((flags & 2) != 0) {
				des = new DESCryptoServiceProvider();

				iv = new byte[8];
				stream.Read(iv, 0, 8);
				des.IV = iv;

				key = new byte[8];
				stream.Read(key, 0, 8);
				keyIsEmpty = true;
				byte[] keyBytes = key;
				foreach (byte keyByte in keyBytes) if (keyByte != 0) {
					keyIsEmpty = false; break;
				}
				// An all-zero key read from the stream is replaced by the executing assembly's
				// public key token.
				if (keyIsEmpty) {
					keyBytes = GetPublicKeyToken(Assembly.GetExecutingAssembly());
					key = keyBytes;
				}
				des.Key = key;

				if (decryptBuffer == null) {
					if (decryptBufferCapacity == int.MaxValue) decryptBuffer.Capacity = (int)stream.Length; else decryptBuffer.Capacity = decryptBufferCapacity;
				}
				decryptBuffer.Position = 0L;
				decryptor = des.CreateDecryptor();
				inputBlockSize = decryptor.InputBlockSize;
				outputBlockSize = decryptor.OutputBlockSize;
				outputBlock = new byte[decryptor.OutputBlockSize];
				inputBlock = new byte[decryptor.InputBlockSize];
				position = (int)stream.Position;
				// Transforms whole blocks only while more than one block remains; with 8-byte
				// blocks and 24 bytes left, two blocks go through this loop and the last 8 bytes
				// go to TransformFinalBlock.
				while (position + inputBlockSize < stream.Length) {
					stream.Read(inputBlock, 0, inputBlockSize);
					written = decryptor.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
					decryptBuffer.Write(outputBlock, 0, written);
					position += inputBlockSize;
				}
				stream.Read(inputBlock, 0, (int)(stream.Length - position));
				finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(stream.Length - position));
				decryptBuffer.Write(finalBlock, 0, finalBlock.Length);

				source = decryptBuffer;
				source.Position = 0L;
				result = decryptBuffer;
			}
			if ((flags & 8) != 0) {
				if (inflateBuffer == null) {
					if (inflateBufferCapacity == int.MinValue) inflateBuffer.Capacity = (int)source.Length * 2; else inflateBuffer.Capacity = inflateBufferCapacity;
				}
				inflateBuffer.Position = 0L;
				deflateStream = new DeflateStream(source, CompressionMode.Decompress);
				chunkSize = 1000;
				chunk = new byte[chunkSize];
				do {
					bytesRead = deflateStream.Read(chunk, 0, chunkSize);
					if (bytesRead > 0) inflateBuffer.Write(chunk, 0, bytesRead);
				} while (bytesRead >= chunkSize);
				result = inflateBuffer;
			}
			if (result != null) return result.ToArray();
			// Reached only when neither stage ran; returns everything from the current position to
			// the end.
			remaining = new byte[(int)(stream.Length - stream.Position)];
			i = stream.Read(remaining, 0, remaining.Length);
			return remaining;
		}

	}
}
