/*
 * Stores and reads the track points that a technician's app reports. The model-based insert writes
 * the fields it is given and fills in defaults: IsResidence becomes 0, and missing dates become
 * the current time, with UpdateDate falling back to CreateDate first. The string overload parses
 * speed and accuracy and hands a bare point to that insert. GetLocation reads one worker's points
 * over a date range, in time order.
 */
using System.Collections.Generic;
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A point of a technician's track as his app reports it (table sms_workerLocation).</summary>
    public class sms_workerLocation
    {
        public int ID { get; set; }
        public string WorkerCode { get; set; }
        /// <summary>1 app start, 2 work-order address, 3 sign-in, 4 shopping cart.</summary>
        public string Type { get; set; }
        public string WorkerType { get; set; }
        public string WorkerTypeName { get; set; }
        public string Lng { get; set; }
        public string Lat { get; set; }
        public decimal? Speed { get; set; }
        public decimal? Accuracy { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string ProvinceName { get; set; }
        public string CityName { get; set; }
        public string TownName { get; set; }
        public string Street { get; set; }
        public string DetailAddress { get; set; }
        /// <summary>Minutes spent at the point; IsResidence 1 from 15 minutes on.</summary>
        public int? ResidenceTime { get; set; }
        public int? IsResidence { get; set; }
        /// <summary>Metres and seconds from the point before, and that time as text.</summary>
        public double? MoveDistance { get; set; }
        public double? MoveTime { get; set; }
        public string StrMoveTime { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public DateTime? RecordDate { get; set; }
    }

    public class sms_workerLocationService : ServiceBase<sms_workerLocation>
    {
        /// <summary>Adds the point; the rows written.</summary>
        public int InsertLoactionData(sms_workerLocation model)
        {
            // ID is not written. UpdateDate prefers the model's own value, then its CreateDate,
            // then now, so a row built from CreateDate alone gets equal create and update times.
            return Insert(ParamInsert.Instance()
                .Column("WorkerCode", model.WorkerCode).Column("Type", model.Type)
                .Column("Lng", model.Lng).Column("Lat", model.Lat)
                .Column("Speed", model.Speed).Column("Accuracy", model.Accuracy)
                .Column("Province", model.Province).Column("City", model.City).Column("Town", model.Town)
                .Column("ProvinceName", model.ProvinceName).Column("CityName", model.CityName).Column("TownName", model.TownName)
                .Column("Street", model.Street).Column("DetailAddress", model.DetailAddress)
                .Column("ResidenceTime", model.ResidenceTime).Column("IsResidence", model.IsResidence ?? 0)
                .Column("MoveDistance", model.MoveDistance).Column("MoveTime", model.MoveTime).Column("StrMoveTime", model.StrMoveTime)
                .Column("CreatePerson", model.CreatePerson).Column("CreateDate", model.CreateDate ?? DateTime.Now)
                .Column("UpdateDate", model.UpdateDate ?? model.CreateDate ?? DateTime.Now)
                .Column("RecordDate", model.RecordDate ?? DateTime.Now));
        }

        /// <summary>Adds a bare point (position, speed and accuracy as the app sent them); 0 when a
        /// number is not one.</summary>
        public int InsertLoactionData(string workerCode, string lat, string lng, string speed, string accuracy)
        {
            // An empty speed or accuracy is stored as 0, not null. For example, speed "" with
            // accuracy "12.5" stores 0 and 12.5. Speed "fast" returns 0 before anything is
            // inserted.
            decimal speedValue = 0, accuracyValue = 0;
            if ((!string.IsNullOrEmpty(speed) && !decimal.TryParse(speed, out speedValue))
                || (!string.IsNullOrEmpty(accuracy) && !decimal.TryParse(accuracy, out accuracyValue)))
                return 0;
            return InsertLoactionData(new sms_workerLocation
            {
                WorkerCode = workerCode, Lat = lat, Lng = lng, Speed = speedValue, Accuracy = accuracyValue,
                CreatePerson = workerCode, CreateDate = DateTime.Now, RecordDate = DateTime.Now
            });
        }

        /// <summary>The worker's reported places between start and end (dates; today when empty), in time order.</summary>
        public List<dynamic> GetLocation(string workerCode, string start, string end)
        {
            // Convert.ToDateTime throws on text it cannot parse. An empty start means midnight
            // today.
            var from = string.IsNullOrEmpty(start) ? DateTime.Now.Date : Convert.ToDateTime(start);
            // With no end, the range runs to the next midnight after from's day. A given end that
            // is a bare date parses to midnight at the start of that day.
            var to = string.IsNullOrEmpty(end) ? from.Date.AddDays(1) : Convert.ToDateTime(end);
            // A null workerCode is replaced by "", so the filter still applies rather than being
            // dropped. Ordering by ID after CreateDate keeps points with equal times in insert
            // order. The end bound is inclusive (LessEqual).
            return GetDynamicList(ParamQuery.Instance().Select("ID,WorkerCode,Type,Lng,Lat,ProvinceName,CityName,TownName,DetailAddress,ResidenceTime,IsResidence,CreateDate")
                .AndWhere("WorkerCode", workerCode ?? "").AndWhere("CreateDate", from, Cp.GreaterEqual).AndWhere("CreateDate", to, Cp.LessEqual).OrderBy("CreateDate,ID"));
        }
    }
}
