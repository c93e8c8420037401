/*
 * Counter-mode stream transform. For each block of input, a copy of the counter is handed to the
 * cipher object, its bytes are XORed with the input and written to output, and then the counter is
 * incremented. The counter persists across calls, so successive calls continue one keystream.
 * Because XOR is its own inverse, the same path serves both directions, and final blocks are
 * handled like any other.
 */
using System;
using Ace = global::weldelin.Ace;

internal sealed class CounterModeTransform : IBlockTransform {
    private readonly IRawBuffer cipher;
    private readonly byte[] counter;

    public CounterModeTransform(IRawBuffer cipher, byte[] initialCounter) {
        if (cipher == null) {
            throw new global::System.ArgumentNullException(StringTable.Get(868784331));
        }
        if (initialCounter == null) {
            throw new global::System.ArgumentNullException(StringTable.Get(868784320));
        }
        if (cipher.GetSize() < 0) {
            throw new global::System.ArgumentException(StringTable.Get(868784373), StringTable.Get(868785934));
        }
        this.cipher = cipher;
        int blockSize = cipher.GetSize();
        this.counter = new byte[blockSize];
        // A shorter initial counter leaves the remaining trailing bytes zero; a longer one is cut
        // to the block size.
        global::System.Buffer.BlockCopy(initialCounter, 0, this.counter, 0, Math.Min(blockSize, initialCounter.Length));
    }

    int IBlockTransform.ProcessBlock(int count, byte[] input, int inputOffset, byte[] output, int outputOffset) {
        return this.Transform(count, input, inputOffset, output, outputOffset);
    }

    int IBlockTransform.ProcessFinalBlock(int count, byte[] input, int inputOffset, byte[] output, int outputOffset) {
        return this.Transform(count, input, inputOffset, output, outputOffset);
    }

    private int Transform(int count, byte[] input, int inputOffset, byte[] output, int outputOffset) {
        int processed, i, j;
        int blockSize = this.cipher.GetSize();
        if (input == null) {
            throw new global::System.ArgumentNullException(StringTable.Get(868785923));
        }
        if (output == null) {
            throw new global::System.ArgumentNullException(StringTable.Get(868785976));
        }
        if (inputOffset < 0 || inputOffset > input.Length - count) {
            throw new global::System.ArgumentOutOfRangeException(StringTable.Get(868785965));
        }
        if (outputOffset < 0 || outputOffset > output.Length - count) {
            throw new global::System.ArgumentOutOfRangeException(StringTable.Get(868785954));
        }
        byte[] keystream = new byte[blockSize];
        processed = 0;
        while (processed < count) {
            global::System.Buffer.BlockCopy(this.counter, 0, keystream, 0, blockSize);
            // The XOR below uses the buffer's contents as SetBuffer leaves them.
            this.cipher.SetBuffer(keystream);
            // The last chunk may be shorter than a block. Its unused keystream bytes are discarded
            // while the counter still advances, so the next call starts on a fresh block.
            int chunk = Math.Min(count - processed, blockSize);
            for (i = 0; i < chunk; i++) {
                keystream[i] ^= input[inputOffset + processed + i];
            }
            global::System.Buffer.BlockCopy(keystream, 0, output, outputOffset + processed, chunk);
            // Big-endian increment with carry: ...00 FF becomes ...01 00, and all FF wraps to all
            // zero.
            for (j = this.counter.Length - 1; j >= 0; j--) {
                this.counter[j]++;
                if (this.counter[j] != 0) {
                    break;
                }
            }
            processed += blockSize;
        }
        // Always reports the whole count as processed.
        return count;
    }
}
