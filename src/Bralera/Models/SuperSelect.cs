namespace Bralera.Models
{
    /// <summary>Choices with no particular value; Default marks "none chosen".</summary>
    public enum SuperSelect
    {
        Default = 0
    }
}
