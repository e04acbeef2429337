/*
 * Kinds of meta-game object, numbered implicitly from 0 with None as the default.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using UnityEngine;

namespace App.Data
{
    public enum MetaObjectType
    {
        None,
        Ribosome,
        Mitochondrion,
        Lysosome,
        Vesicle,
        Golgi,
        Centrosome,
        Virus,
        Nucleus
    }
}
