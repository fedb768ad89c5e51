// Stand-in for the Kingdee Cloud ERP's bill API: records each bill saved, answers the ERP's number for it.
using System.Collections.Generic;

namespace Stubs.Kingdee
{
    public static class KingdeeCloud
    {
        /// <summary>The bills saved, in order: form id and bill number.</summary>
        public static readonly List<KeyValuePair<string, string>> Saved = new List<KeyValuePair<string, string>>();

        /// <summary>Saves a bill of the form; the ERP number it got, or null when the bill has no number.</summary>
        public static string Save(string formId, string billNo, string json)
        {
            if (string.IsNullOrEmpty(billNo))
                return null;
            lock (Saved)
            {
                Saved.Add(new KeyValuePair<string, string>(formId, billNo));
                return formId + "-" + Saved.Count.ToString("D6");
            }
        }
    }
}
