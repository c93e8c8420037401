/*
 * Encrypts and decrypts one block at a time, in place, with AES through RijndaelManaged in ECB
 * mode without padding, as the raw block cipher that a chaining mode builds on.
 */
using System;
using System.Security.Cryptography;

sealed class AesEcbBlockCipher : ICipher2, System.IDisposable
{
    private readonly System.Security.Cryptography.RijndaelManaged _mCodec;
    private readonly System.Security.Cryptography.ICryptoTransform _mEncoder, _mDecoder;

    public AesEcbBlockCipher(byte[] key)
    {
        _mCodec = new System.Security.Cryptography.RijndaelManaged();
        // The key size follows the key length, so a 16-byte key gives 128 bits; the block size
        // stays at the default 128 bits, making blocks 16 bytes.
        _mCodec.KeySize = key.Length * 8;
        _mCodec.Key = key;
        _mCodec.Padding = System.Security.Cryptography.PaddingMode.None;
        _mCodec.Mode = System.Security.Cryptography.CipherMode.ECB;
        _mEncoder = _mCodec.CreateEncryptor();
        _mDecoder = _mCodec.CreateDecryptor();
    }

    ~AesEcbBlockCipher()
    { _Dispose(false); }

    int ICipher2.__GetInputBlockSize()
    {
        return _mCodec.BlockSize / 8;
    }

    void ICipher2.__Encrypt(byte[] message)
    {
        // Transforms exactly the first block of the array in place, so callers pass block-sized
        // buffers.
        _mEncoder.TransformBlock(message, 0, _mCodec.BlockSize / 8, message, 0);
    }

    void ICipher2.__Decrypt(byte[] message)
    {
        _mDecoder.TransformBlock(message, 0, _mCodec.BlockSize / 8, message, 0);
    }

    public void Dispose()
    {
        _Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    private void _Dispose(bool disposing)
    {
        if (disposing)
        {
            _mEncoder.Dispose();
            _mDecoder.Dispose();
            _mCodec.Dispose();
        }
    }
}
