/*
 * Decompresses a block-structured, Huffman-coded byte stream. CopyStream pulls output through
 * InflateDecoder.Read in 4096-byte chunks. InflateDecoder reads each block header through
 * BitReader, then fills the caller's buffer with raw stored bytes or with decoded literals and
 * back-reference matches. Every output byte is mirrored into OutputWindow so that later matches
 * can copy from it. The current block type, the pending match length and distance, and the
 * end-of-block flag persist between Read calls, so a block or a match can span several calls.
 */
using System;
using System.IO;

internal sealed class Inflate
{
	public static void CopyStream(Stream input, Stream output)
	{
		byte[] buffer = new byte[4096];
		Inflate.InflateDecoder decoder = new Inflate.InflateDecoder(input);
		int read;
		// Read returns fewer bytes than requested only after the final block, so the loop ends
		// when the input is fully decoded.
		while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
		{
			output.Write(buffer, 0, read);
		}
	}

	public sealed class InflateDecoder
	{
		private const int StoredBlock = 14;

		private const int FixedBlock = 9;

		private const int DynamicBlock = 4;

		/// <summary>
		/// XORed with the 16-bit stored-block length that is read after byte alignment.
		/// </summary>
		private const int StoredLengthMask = 53768;

		private Inflate.BitReader reader;

		/// <summary>
		/// Null for stored blocks; otherwise it holds the two roots that Decode walks.
		/// </summary>
		private TreePair trees;

		private bool lastBlock;

		private int storedRemaining;

		private long blockStartBit;

		private long blockEndBit;

		private bool finished;

		/// <summary>
		/// Bytes of the current match not yet emitted because the caller's buffer filled up;
		/// together with matchDistance, this lets CopyMatch resume the match on the next Read.
		/// </summary>
		private int matchRemaining;

		private bool endOfBlock;

		private Inflate.OutputWindow window = new Inflate.OutputWindow(32769);

		/// <summary>
		/// The value -1 means no block is open, which makes Read call ReadBlockHeader next.
		/// </summary>
		private int blockType = -1;

		private int matchDistance = -1;

		public InflateDecoder(Stream input)
		{
			this.reader = new Inflate.BitReader(input);
		}

		public int Read(byte[] buffer, int offset, int count)
		{
			if (count == 0 || this.finished)
			{
				return 0;
			}
			int total = 0;
			while (total < count)
			{
				while (this.blockType < 0 && !this.finished)
				{
					// ReadBlockHeader returns false only after a block flagged as last has already
					// been opened, and that marks the decoder finished.
					this.finished = !this.ReadBlockHeader();
				}
				if (this.finished)
				{
					break;
				}
				int read = this.ReadBlockData(buffer, offset + total, count - total);
				if (read > 0)
				{
					total += read;
				}
				else
				{
					// A return of zero means the block is exhausted (its stored length is used up,
					// or symbol 256 was read), so the next pass opens a new block.
					this.blockType = -1;
				}
			}
			return total;
		}

		private bool ReadBlockHeader()
		{
			if (this.lastBlock)
			{
				return false;
			}
			this.blockStartBit = this.reader.BitPosition;
			// A 1-bit last-block flag, followed by a 4-bit type that is compared with the three
			// block constants.
			this.lastBlock = this.reader.ReadBits(1) > 0;
			this.blockType = this.reader.ReadBits(4);
			if (this.blockType == StoredBlock)
			{
				// Leftover bits are dropped so the 16-bit length and the stored bytes start on a
				// byte boundary, as ReadBytes requires.
				this.reader.AlignToByte();
				this.storedRemaining = this.reader.ReadBits(16) ^ StoredLengthMask;
				this.trees = null;
				// Setting endOfBlock keeps ReadBlockData out of the Huffman branch for stored
				// blocks.
				this.endOfBlock = true;
			}
			else if (this.blockType == FixedBlock)
			{
				this.trees = DeflateTables.lu;
				this.storedRemaining = 0;
				this.endOfBlock = false;
			}
			else if (this.blockType == DynamicBlock)
			{
				CodeEntry[] literals;
				CodeEntry[] distances;
				this.ReadTrees(this.reader, out literals, out distances);
				this.storedRemaining = 0;
				this.trees = DeflateTables.mc(literals, distances);
				this.endOfBlock = false;
			}
			this.blockEndBit = this.reader.BitPosition;
			return true;
		}

		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;
			if (this.blockType == StoredBlock)
			{
				if (this.storedRemaining > 0)
				{
					int chunk = Math.Min(count, this.storedRemaining);
					this.reader.ReadBytes(buffer, offset, chunk);
					// Stored bytes also enter the window, so matches in later blocks can reach
					// back into them.
					this.window.WriteBytes(buffer, offset, chunk);
					offset += chunk;
					count -= chunk;
					this.storedRemaining -= chunk;
				}
			}
			else if (!this.endOfBlock)
			{
				if (this.matchRemaining > 0)
				{
					// Finishes a match left pending by an earlier call before any new symbol is
					// decoded.
					this.CopyMatch(buffer, ref offset, ref count);
				}
				while (count > 0)
				{
					int symbol = Inflate.InflateDecoder.Decode(this.reader, this.trees.LengthRoot);
					// Symbol 256 ends the block; the next call then returns 0 and Read opens
					// another block.
					this.endOfBlock = symbol == 256;
					if (this.endOfBlock)
					{
						break;
					}
					if (symbol < 256)
					{
						buffer[offset++] = (byte)symbol;
						this.window.WriteByte((byte)symbol);
						count--;
					}
					else if (symbol <= 285)
					{
						// Symbols 257 to 285 encode a length, and each is followed by a distance
						// code.
						this.matchRemaining = Inflate.InflateDecoder.ReadLength(this.reader, symbol);
						this.matchDistance = Inflate.InflateDecoder.ReadDistance(this.reader, this.trees.DistanceRoot);
						this.CopyMatch(buffer, ref offset, ref count);
					}
				}
			}
			this.blockEndBit = this.reader.BitPosition;
			return offset - start;
		}

		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(this.matchRemaining, count);
			// The chunk is at most matchDistance bytes long, because a shorter distance means the
			// match overlaps its own output; repeating the chunk reproduces that output. For
			// example, with history ending "ab", distance 2 and length 5 give "ab", "ab", "a",
			// which is "ababa".
			byte[] chunk = this.window.CopyFromHistory(this.matchDistance, Math.Min(length, this.matchDistance));
			count -= length;
			this.matchRemaining -= length;
			while (length > chunk.Length)
			{
				Array.Copy(chunk, 0, buffer, offset, chunk.Length);
				offset += chunk.Length;
				length -= chunk.Length;
				this.window.WriteBytes(chunk, 0, chunk.Length);
			}
			Array.Copy(chunk, 0, buffer, offset, length);
			offset += length;
			this.window.WriteBytes(chunk, 0, length);
		}

		/// <summary>
		/// Returns true when all count bytes were decoded and discarded, and false if the data
		/// ended first.
		/// </summary>
		public bool SkipBytes(int count)
		{
			byte[] array = new byte[1024];
			int read;
			while (count > 0 && (read = this.Read(array, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		public void Drain()
		{
			byte[] array = new byte[1024];
			while (this.Read(array, 0, 1024) > 0)
			{
			}
		}

		private static int Decode(Inflate.BitReader reader, HuffmanNode node)
		{
			while (!node.IsLeaf)
			{
				// Reads one bit per tree level.
				node = reader.ReadBits(1) > 0 ? node.Right : node.Left;
			}
			return node.Value;
		}

		private static int ReadLength(Inflate.BitReader reader, int symbol)
		{
			int length;
			int extraBits;
			DeflateTables.mc(symbol, out length, out extraBits);
			if (extraBits > 0)
			{
				return length + reader.ReadBits(extraBits);
			}
			return length;
		}

		private static int ReadDistance(Inflate.BitReader reader, HuffmanNode root)
		{
			int symbol = Inflate.InflateDecoder.Decode(reader, root);
			int distance = DeflateTables.ly[symbol];
			int extraBits = DeflateTables.lz[symbol];
			if (extraBits <= 0)
			{
				return distance;
			}
			return distance + reader.ReadBits(extraBits);
		}

		private void ReadTrees(Inflate.BitReader reader, out CodeEntry[] literals, out CodeEntry[] distances)
		{
			// The counts are 5 bits plus 257, 5 bits plus 1, and 4 bits plus 4; a zero in the last
			// field reads 4 code-length entries, and entries that are not read stay 0.
			int literalCount = reader.ReadBits(5) + 257;
			int distanceCount = reader.ReadBits(5) + 1;
			int codeLengthCount = reader.ReadBits(4) + 4;
			int[] order = DeflateTables.lv;
			int[] codeLengthLengths = new int[19];
			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengthLengths[order[i]] = reader.ReadBits(3);
			}
			CodeEntry[] codeLengthCodes = DeflateTables.mc(codeLengthLengths);
			HuffmanNode codeLengthRoot = DeflateTables.qy(codeLengthCodes);
			// Literal and distance lengths are decoded as one run, so a repeat code can cross from
			// one set into the other before the run is split.
			int[] lengths = Inflate.InflateDecoder.ReadCodeLengths(reader, codeLengthRoot, literalCount + distanceCount);
			literals = new CodeEntry[literalCount];
			for (int i = 0; i < literalCount; i++)
			{
				literals[i].Length = lengths[i];
			}
			DeflateTables.mc(literals);
			distances = new CodeEntry[distanceCount];
			for (int i = 0; i < distanceCount; i++)
			{
				distances[i].Length = lengths[i + literalCount];
			}
			DeflateTables.mc(distances);
		}

		/// <summary>
		/// Symbols 0 to 15 are lengths. Symbol 16 repeats the previous length 3 to 6 times, 17
		/// skips 3 to 10 zeros, and 18 skips 11 to 138 zeros; skipped slots keep the array's
		/// default of 0. For example, 17 with extra bits 2 gives 5 zeros, so index moves 4 and then
		/// 1.
		/// </summary>
		private static int[] ReadCodeLengths(Inflate.BitReader reader, HuffmanNode root, int count)
		{
			int[] lengths = new int[count];
			int index = 0;
			while (index < count)
			{
				int symbol = Inflate.InflateDecoder.Decode(reader, root);
				if (symbol < 16)
				{
					lengths[index] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = reader.ReadBits(2) + 3;
					for (int i = 0; i < repeat; i++)
					{
						lengths[index + i] = lengths[index - 1];
					}
					index += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = reader.ReadBits(3) + 3;
					index += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = reader.ReadBits(7) + 11;
					index += zeros - 1;
				}
				index++;
			}
			return lengths;
		}
	}

	/// <summary>
	/// Delivers bits least-significant first; bitBuffer holds bitCount loaded bits, of which
	/// bitsUsed are already consumed.
	/// </summary>
	private sealed class BitReader
	{
		private uint bitBuffer;

		private int bitsUsed;

		private int bitCount;

		private Stream stream;

		internal long BitPosition;

		internal BitReader(Stream input)
		{
			this.stream = input;
		}

		internal int ReadBits(int count)
		{
			this.BitPosition += count;
			// For example, with bitCount 8 and bitsUsed 5, ReadBits(4) needs 1 more bit, so one
			// byte is loaded at shift 8; the 4 bits come from shift 5, and bitsUsed becomes 9 and
			// is then compacted away.
			int needed = count - (this.bitCount - this.bitsUsed);
			while (needed > 0)
			{
				// At the end of the stream ReadByte returns -1, and the checked cast throws
				// OverflowException.
				this.bitBuffer |= checked((uint)this.stream.ReadByte()) << this.bitCount;
				this.bitCount += 8;
				needed -= 8;
			}
			int result = (int)(this.bitBuffer >> this.bitsUsed) & ((1 << count) - 1);
			this.bitsUsed += count;
			if (this.bitCount == this.bitsUsed)
			{
				this.bitsUsed = 0;
				this.bitCount = 0;
				this.bitBuffer = 0u;
			}
			else if (this.bitsUsed >= 8)
			{
				// Shifting out consumed bytes keeps the pending bits within 32 bits.
				this.bitBuffer >>= this.bitsUsed;
				this.bitCount -= this.bitsUsed;
				this.bitsUsed = 0;
			}
			return result;
		}

		internal void AlignToByte()
		{
			if (this.bitCount != this.bitsUsed)
			{
				// The discarded bits still count toward BitPosition.
				this.BitPosition += this.bitCount - this.bitsUsed;
			}
			this.bitCount = (this.bitsUsed = 0);
			this.bitBuffer = 0u;
		}

		internal void ReadBytes(byte[] buffer, int offset, int count)
		{
			// Reads straight from the stream and bypasses bitBuffer, so it must follow
			// AlignToByte.
			int read = this.stream.Read(buffer, offset, count);
			this.BitPosition += read << 3;
		}
	}

	/// <summary>
	/// A circular history of the most recent output; position is the next slot to write.
	/// </summary>
	private sealed class OutputWindow
	{
		private byte[] buffer;

		private int position;

		internal int Size;

		internal long TotalWritten;

		internal OutputWindow(int size)
		{
			this.Size = size;
			this.buffer = new byte[size];
		}

		internal void WriteByte(byte value)
		{
			this.buffer[this.position++] = value;
			if (this.position >= this.Size)
			{
				this.position = 0;
			}
			this.TotalWritten += 1L;
		}

		internal void WriteBytes(byte[] data, int offset, int count)
		{
			this.TotalWritten += count;
			// A write of at least Size bytes keeps only its last Size bytes.
			if (count >= this.Size)
			{
				Array.Copy(data, offset + count - this.Size, this.buffer, 0, this.Size);
				this.position = 0;
				return;
			}
			if (this.position + count > this.Size)
			{
				int head = this.Size - this.position;
				int tail = this.position + count - this.Size;
				Array.Copy(data, offset, this.buffer, this.position, head);
				Array.Copy(data, offset + head, this.buffer, 0, tail);
				this.position = tail;
				return;
			}
			Array.Copy(data, offset, this.buffer, this.position, count);
			this.position += count;
			if (this.position == this.Size)
			{
				this.position = 0;
			}
		}

		/// <summary>
		/// Returns the length bytes that start distance bytes behind position. For example, with
		/// position 10, distance 30 and length 25, wrapped is 20, so 20 bytes come from the end of
		/// the buffer and 5 from its start.
		/// </summary>
		internal byte[] CopyFromHistory(int distance, int length)
		{
			byte[] result = new byte[length];
			if (this.position >= distance)
			{
				Array.Copy(this.buffer, this.position - distance, result, 0, length);
				return result;
			}
			int wrapped = distance - this.position;
			if (wrapped >= length)
			{
				Array.Copy(this.buffer, this.Size - wrapped, result, 0, length);
				return result;
			}
			Array.Copy(this.buffer, this.Size - wrapped, result, 0, wrapped);
			Array.Copy(this.buffer, 0, result, wrapped, length - wrapped);
			return result;
		}
	}
}
