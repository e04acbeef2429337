using UnityEngine;
using Newtonsoft.Json.Linq;

namespace RenleRa.Json.Examples
{
    /// <summary>
    /// To know the object class type when serializing the object.
    /// </summary>
    public enum JNObjectType
    {
        /// <summary>
        /// BaseClass is 0, so an unset type reads as the base class.
        /// </summary>
        BaseClass,
        SubClass
    }
}
