using System;

namespace Bralera.Models
{
    /// <summary>Marks a handler method; NotJurisdiction: callable without a menu right.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BaseHandlerAttribute : Attribute
    {
        public bool NotJurisdiction { get; set; }
    }
}
