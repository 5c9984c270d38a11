/// <summary>
/// Defines the PUN Logging levels
/// </summary>
public enum PhotonLogLevel
{
    /// <summary>Show only errors. Minimal output. Note: Some might be "runtime errors" which you have to expect.</summary>
    ErrorsOnly = 0,

    /// <summary>Logs some of the workflow, calls and results.</summary>
    Informational = 1,

    /// <summary>Every call and businesslogic result is logged. Can be a lot of output. Use with care.</summary>
    Full = 2
}
