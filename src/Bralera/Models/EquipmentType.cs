namespace Bralera.Models
{
    /// <summary>Kinds of equipment (codes of the EquipmentType list).</summary>
    public enum EquipmentType
    {
        /// <summary>Commercial machines.</summary>
        商用 = 618,
        /// <summary>Whole machines (as against filters and parts).</summary>
        整机 = 618
    }
}
