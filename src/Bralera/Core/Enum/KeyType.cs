namespace Bralera.Core.Enum
{
    /// <summary>How ServiceBase.GetModelKey makes a new key.</summary>
    public enum KeyType
    {
        /// <summary>Prefix, date, then a running number.</summary>
        Number,
        /// <summary>Prefix, the current time to the second (yyyyMMddHHmmss), then a running number.</summary>
        Time
    }
}
