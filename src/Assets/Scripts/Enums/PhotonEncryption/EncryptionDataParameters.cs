/// <summary>
/// Constants for values in the encryption process packages.
/// </summary>
public static class EncryptionDataParameters
{
    /// <summary>Key for encryption mode.</summary>
    public const byte Mode = 0;

    /// <summary>Key for Secret or PublicKey on client</summary>
    public const byte Secret1 = 1;

    /// <summary>
    /// Key for second Secret.
    /// </summary>
    public const byte Secret2 = 2;
}
