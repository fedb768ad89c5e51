namespace Bralera.Core.Enum
{
    /// <summary>How ServiceBase.GetModelKey makes a new key.</summary>
    public enum KeyType
    {
        /// <summary>Prefix, date, then a running number.</summary>
        Number,
        /// <summary>Prefix, then a running number.</summary>
        Prefix,
        /// <summary>Prefix, today as yymmdd, then a running number of at least 5 digits.</summary>
        KeyString,
        /// <summary>Prefix, today as yyyymmdd, then a running number of at least 4 digits.</summary>
        OrderKey,
        /// <summary>Prefix, this month as yyyymm, then a running number of at least 4 digits.</summary>
        NumberMonth,
        /// <summary>Prefix and a new GUID (32 hex digits).</summary>
        Guid,
        /// <summary>Prefix, the current time to the second (yyyyMMddHHmmss), then a running number.</summary>
        Time,
        /// <summary>Prefix, year and month (yyyyMM), then a running number.</summary>
        MONTH
    }
}
