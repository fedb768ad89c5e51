// Stand-in for the partner factory's work-order system (on-site check-in push): records each
// check-in in PunchCards and answers as the factory does: state 1 with its message, or 0 and why.
using System.Collections.Generic;

namespace Bralera.Models
{
    public class OLWorkOrder
    {
        public static readonly List<string[]> PunchCards = new List<string[]>();

        /// <summary>location "lng,lat", the factory's order number, the worker, a remark, the token.</summary>
        public dynamic PostPunchCard(string location, string factoryOrderNo, string workerName, string remark, string token)
        {
            var expando = new System.Dynamic.ExpandoObject();
            var result = (IDictionary<string, object>)expando;
            if (string.IsNullOrEmpty(factoryOrderNo) || string.IsNullOrEmpty(token))
            {
                result["state"] = 0;
                result["content"] = "工单号或令牌为空";
                return expando;
            }
            lock (PunchCards)
                PunchCards.Add(new[] { location, factoryOrderNo, workerName, remark });
            result["state"] = 1;
            result["content"] = "打卡成功";
            return expando;
        }
    }
}
