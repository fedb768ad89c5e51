namespace Bralera.Data
{
    /// <summary>Type hint for a value handed to the database.</summary>
    public enum DataTypes
    {
        Object,
        String,
        DateTime,
        Int32,
        Decimal,
        Boolean
    }
}
