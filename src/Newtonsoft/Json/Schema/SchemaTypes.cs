/*
 * Schema id handling choices, plus the validation event handler delegate.
 */
namespace Newtonsoft.Json.Schema
{
    public enum UndefinedSchemaIdHandling
    {
        None,
        UseTypeName,
        UseAssemblyQualifiedName
    }

    public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
