/// <summary>
/// A block cipher working on one block in place (AesEcbBlockCipher).
/// </summary>
internal interface ICipher2
{
    int __GetInputBlockSize();

    void __Encrypt(byte[] block);

    void __Decrypt(byte[] block);
}

/// <summary>
/// A cipher mode over an ICipher2: transforms count bytes from input into output; returns count.
/// </summary>
internal interface ICipher
{
    int Encrypt(int count, byte[] input, int inputOffset, byte[] output, int outputOffset);

    int Decrypt(int count, byte[] input, int inputOffset, byte[] output, int outputOffset);
}
