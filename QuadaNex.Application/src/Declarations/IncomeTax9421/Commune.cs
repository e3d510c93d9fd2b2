/*
 * Wraps a single code string, serialized as a child element named code.
 */
using System.Xml.Serialization;

namespace QuadaNex.Application.Declarations.IncomeTax9421
{
    public class Commune
    {
        [global::System.Xml.Serialization.XmlElementAttribute(ElementName="code")]
        public string code { get; set; }
    }
}
