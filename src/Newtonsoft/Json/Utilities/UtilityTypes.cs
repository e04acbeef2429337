/*
 * Internal wrappers that expose the underlying collection, dictionary or list behind the
 * non-generic IList or IDictionary interfaces. The file also holds delegates for parameterless
 * creation and for invoking a method on a target with params arguments.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
    internal delegate T Creator<T>();

    public delegate object D1();

    internal interface IWrappedCollection : IList
    {
        object UnderlyingCollection { get; }
    }

    internal interface IWrappedDictionary : IDictionary
    {
        object UnderlyingDictionary { get; }
    }

    internal interface IWrappedList : IList
    {
        object UnderlyingList { get; }
    }

    internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
