/*
 * Option enums and one interface for JSON serialization settings. Most enums are plain choices.
 * The [Flags] enums define combined members whose values are the OR of simpler ones. IJsonLineInfo
 * reports a line and position only when HasLineInfo says these are available.
 */
using System;

namespace Newtonsoft.Json
{
    public enum ConstructorHandling
    {
        Default,
        AllowNonPublicDefaultConstructor
    }

    [Flags]
    public enum DefaultValueHandling
    {
        Include = 0,
        Ignore = 1,
        Populate = 2,
        /// <summary>
        /// 3 is Ignore (1) | Populate (2), so a test for either bit matches it.
        /// </summary>
        IgnoreAndPopulate = 3
    }

    public enum Formatting
    {
        None,
        Indented
    }

    public interface IJsonLineInfo
    {
        bool HasLineInfo();
        int LineNumber { get; }
        int LinePosition { get; }
    }

    public enum MemberSerialization
    {
        OptOut,
        OptIn
    }

    public enum MissingMemberHandling
    {
        Ignore,
        Error
    }

    public enum NullValueHandling
    {
        Include,
        Ignore
    }

    public enum ObjectCreationHandling
    {
        Auto,
        Reuse,
        Replace
    }

    [Flags]
    public enum PreserveReferencesHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        /// <summary>
        /// All is 3, which is Objects | Arrays.
        /// </summary>
        All = 3
    }

    public enum ReferenceLoopHandling
    {
        Error,
        Ignore,
        Serialize
    }

    public enum Required
    {
        Default,
        AllowNull,
        Always
    }

    [Flags]
    public enum TypeNameHandling
    {
        None = 0,
        Objects = 1,
        Arrays = 2,
        Auto = 4,
        /// <summary>
        /// All is 3, which is Objects | Arrays and excludes Auto (4); All &amp; Auto is 0.
        /// </summary>
        All = 3
    }
}
