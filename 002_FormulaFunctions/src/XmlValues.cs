/*
 * Holds the urn:eos XML namespace and the two qualified element names, phase and collection, built
 * in it.
 */
namespace FormulaFunctions
{
    internal static class XmlValues
    {
        internal static readonly System.Xml.Linq.XNamespace EoSNamespace = "urn:eos";

        internal static readonly System.Xml.Linq.XName EoSPhase = EoSNamespace + "phase";

        internal static readonly System.Xml.Linq.XName EoSCollection = EoSNamespace + "collection";
    }
}
