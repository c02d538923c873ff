using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace EoS.Xml
{
    /// <summary>
    /// Reads objects from XML: each element names its type in a type attribute, and that type is
    /// made with its (XFormatter, XElement) constructor.
    /// </summary>
    public class XFormatter
    {
        public XFormatter()
        {
        }

        /// <summary>
        /// Makes the type named by the element's type attribute (the project's types by full name,
        /// a caller's assembly-qualified) and returns it as T.
        /// </summary>
        public T Deserialize<T>(XElement element)
        {
            XAttribute typeName = element.Attribute("type");
            if (typeName == null)
            {
                throw new XmlException("Element " + element.Name + " has no type attribute.");
            }
            Type type = Type.GetType(typeName.Value);
            if (type == null)
            {
                throw new TypeLoadException("Type " + typeName.Value + " cannot be found.");
            }
            // Exceptions from the constructor, e.g. an unknown let further down, pass through
            // unwrapped.
            return (T)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions, null, new object[] { this, element }, null);
        }

        /// <summary>
        /// Reads the quantity attribute, or fallback where there is none, as an invariant-culture
        /// number; text that is not a number names an eos:let, found on the element or else on its
        /// nearest ancestor that has one, whose value is read instead.
        /// </summary>
        public double GetQuantity(string fallback, XElement element)
        {
            string text = element.Attribute("quantity")?.Value ?? fallback;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double quantity))
            {
                return quantity;
            }
            for (XElement e = element; e != null; e = e.Parent)
            {
                XElement let = XElementExtensions.FindLetByName(text, e);
                if (let != null)
                {
                    return double.Parse(let.Attribute("value").Value, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
            }
            throw new XmlException("No eos:let named " + text + " is found.");
        }
    }
}
