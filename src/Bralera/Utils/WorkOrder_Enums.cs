namespace Bralera.Utils
{
    /// <summary>Codes stored in sms_WorkOrder (the Status codes are sys_code codes).</summary>
    public static class WorkOrder_Enums
    {
        /// <summary>Status.</summary>
        public static class Status
        {
            /// <summary>Booked, waiting for the service point to take it.</summary>
            public const string ApplyForServiceSuccess = "608";
            /// <summary>Dispatched to a technician.</summary>
            public const string Distribution = "613";
            /// <summary>Dispatched again.</summary>
            public const string ReAssignment = "731";
        }

        /// <summary>DistributionStatus: how a transferred order is handed on.</summary>
        public static class AllotOrderMethp
        {
            /// <summary>Service points of other areas pick it up.</summary>
            public const string ForeignOrder = "2";
        }
    }
}
