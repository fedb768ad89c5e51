namespace Bralera.Core.Enum
{
    /// <summary>How ServiceBase.GetModelKey makes a new key.</summary>
    public enum KeyType
    {
        /// <summary>Prefix, date, then a running number.</summary>
        Number,
        /// <summary>Prefix, year and month (yyyyMM), then a running number.</summary>
        MONTH
    }
}
