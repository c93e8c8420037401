/*
 * Applies cipher block chaining over any ICipher2 block cipher. Before encryption, each plaintext
 * block is XORed with the previous ciphertext block, or with the stored vector for the first
 * block, and decryption reverses this. The vector is copied at construction, so later changes to
 * the caller's array have no effect.
 */
using System;

sealed class CbcCipherMode : ICipher
{
    private readonly ICipher2 _mCipher;
    private readonly byte[] _mVector;

    internal CbcCipherMode(ICipher2 cipher, byte[] vector)
    {
        _mCipher = cipher;
        _mVector = new byte[cipher.__GetInputBlockSize()];
        Buffer.BlockCopy(vector, 0, _mVector, 0, cipher.__GetInputBlockSize());
    }

    int ICipher.Encrypt(int count, byte[] input, int inputOffset, byte[] output, int outputOffset)
    {
        var blockSize = _mCipher.__GetInputBlockSize();
        _Validate(blockSize, count, input, inputOffset, output, outputOffset);
        // Encryption carries the chain forward: the last ciphertext block is saved as the vector
        // for the next call, so consecutive calls continue one stream.
        var chain = new byte[blockSize];
        Buffer.BlockCopy(_mVector, 0, chain, 0, blockSize);
        for (var done = 0; done < count; done += blockSize)
        {
            for (var i = 0; i < blockSize; i++)
                chain[i] ^= input[inputOffset + done + i];
            _mCipher.__Encrypt(chain);
            Buffer.BlockCopy(chain, 0, output, outputOffset + done, blockSize);
        }
        Buffer.BlockCopy(chain, 0, _mVector, 0, blockSize);
        return count;
    }

    int ICipher.Decrypt(int count, byte[] input, int inputOffset, byte[] output, int outputOffset)
    {
        var blockSize = _mCipher.__GetInputBlockSize();
        _Validate(blockSize, count, input, inputOffset, output, outputOffset);
        var previous = new byte[blockSize];
        // Decryption starts from the stored vector and saves the last ciphertext block as the
        // vector for the next call.
        Buffer.BlockCopy(_mVector, 0, previous, 0, blockSize);
        var block = new byte[blockSize];
        for (var done = 0; done < count; done += blockSize)
        {
            Buffer.BlockCopy(input, inputOffset + done, block, 0, blockSize);
            _mCipher.__Decrypt(block);
            for (var i = 0; i < blockSize; i++)
                block[i] ^= previous[i];
            // The ciphertext block is saved before the output is written, so decryption also works
            // when input and output are the same buffer.
            Buffer.BlockCopy(input, inputOffset + done, previous, 0, blockSize);
            Buffer.BlockCopy(block, 0, output, outputOffset + done, blockSize);
        }
        Buffer.BlockCopy(previous, 0, _mVector, 0, blockSize);
        return count;
    }

    private static void _Validate(int blockSize, int count, byte[] input, int inputOffset, byte[] output, int outputOffset)
    {
        // The count must be a positive multiple of the block size, such as 32 with 16-byte blocks,
        // and both ranges must fit inside their arrays.
        if (count <= 0 || 0 != count % blockSize)
            throw new ArgumentException(StringTable.Get(-696836732), StringTable.Get(-696836710));
        if (null == input)
            throw new ArgumentNullException(StringTable.Get(-696836755));
        if (null == output)
            throw new ArgumentNullException(StringTable.Get(-696836752));
        if (inputOffset < 0 || inputOffset > input.Length - count)
            throw new ArgumentOutOfRangeException(StringTable.Get(-696836741));
        if (outputOffset < 0 || outputOffset > output.Length - count)
            throw new ArgumentOutOfRangeException(StringTable.Get(-696836786));
    }
}
