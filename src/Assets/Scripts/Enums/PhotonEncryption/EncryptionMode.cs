/// <summary>
/// Enables or disables encryption of the UDP datagrams and amends the key exchange process of the connection.
/// </summary>
public enum EncryptionMode
{
    /// <summary>
    /// Default. Encrypt payload only.
    /// </summary>
    PayloadEncryption = 0,

    /// <summary>
    /// Encrypt the UDP datagrams, encrypt payloads and authenticate events.
    /// </summary>
    DatagramEncryption = 10
}
