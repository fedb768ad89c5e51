/*
 * Stores water TDS readings with their region codes, names and coordinates. CreateData first
 * counts existing rows at the same Lng and Lat and returns -1 on a match; otherwise it inserts
 * every property as a column. The caller supplies TDSNo, both dates and both persons, and nothing
 * here fills them.
 */
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A water TDS reading a technician took at a place (table sms_TDSLocation).</summary>
    public class sms_TDSLocation
    {
        public string TDSNo { get; set; }
        public string WorkerID { get; set; }
        public int TDS { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string ProvinceName { get; set; }
        public string CityName { get; set; }
        public string TownName { get; set; }
        public string Street { get; set; }
        public string DetailAddress { get; set; }
        public string Lng { get; set; }
        public string Lat { get; set; }
        public string Remark { get; set; }
        public string CreatePerson { get; set; }
        /// <summary>
        /// This is non-nullable, so an unset value is DateTime.MinValue, and CreateData passes that
        /// value to the insert as it is.
        /// </summary>
        public DateTime CreateDate { get; set; }
        public string UpdatePerson { get; set; }
        public DateTime UpdateDate { get; set; }
    }

    public class sms_TDSLocationService : ServiceBase<sms_TDSLocation>
    {
        /// <summary>Stores the reading: 1 when stored, -1 when a reading exists at the same place (same Lng and Lat), 0 when nothing was written.</summary>
        public int CreateData(sms_TDSLocation item)
        {
            // Any row with equal Lng and Lat blocks the insert, whichever worker took it and
            // whenever.
            if (GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("Lng", item.Lng).AndWhere("Lat", item.Lat)) > 0)
                return -1;
            // The row count from Insert becomes the result, so 1 means stored and 0 means nothing
            // was written.
            return Insert(ParamInsert.Instance()
                .Column("TDSNo", item.TDSNo).Column("WorkerID", item.WorkerID).Column("TDS", item.TDS)
                .Column("Province", item.Province).Column("City", item.City).Column("Town", item.Town)
                .Column("ProvinceName", item.ProvinceName).Column("CityName", item.CityName).Column("TownName", item.TownName)
                .Column("Street", item.Street).Column("DetailAddress", item.DetailAddress).Column("Lng", item.Lng).Column("Lat", item.Lat)
                .Column("Remark", item.Remark).Column("CreatePerson", item.CreatePerson).Column("CreateDate", item.CreateDate)
                .Column("UpdatePerson", item.UpdatePerson).Column("UpdateDate", item.UpdateDate));
        }
    }
}
