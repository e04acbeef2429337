/*
 * Indexable enumerable of JSON tokens, where a key selects child tokens.
 */
using System.Collections.Generic;

namespace Newtonsoft.Json.Linq
{
    public interface IJEnumerable<T> : IEnumerable<T> where T : JToken
    {
        IJEnumerable<JToken> this[object key] { get; }
    }
}
