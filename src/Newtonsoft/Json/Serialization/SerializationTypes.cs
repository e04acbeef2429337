/*
 * Serialization contracts: resolving a contract per Type and reading or writing a member on a
 * target. The file also holds metadata-class lookup and a constructor delegate that takes its
 * arguments as a params object array.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
    public interface IContractResolver
    {
        JsonContract ResolveContract(Type type);
    }

    internal interface IMetadataTypeAttribute
    {
        Type MetadataClassType { get; }
    }

    public interface IValueProvider
    {
        void SetValue(object target, object value);
        object GetValue(object target);
    }

    public delegate object ObjectConstructor<T>(params object[] args);
}
