using System;
using System.Runtime.Serialization;
using System.Xml;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// Resolves types that are unknown by serialization framework. This will cause the serializer
    /// to attempt to serialize the unknown type into a recognized structure. No guarantees of the
    /// serialized data yet.
    /// </summary>
    public class UnexpectedDataTypeResolver : DataContractResolver
    {
        /// <summary>
        /// Identifier used to assign to any xml type going onto the wire in case of unknown
        /// data structure declared to serializer.
        /// </summary>
        private string unexpectedDataTypeNamespace = "http://www.vendor.example/Milarex.Libraries.WCFSupport/UnexpectedDataTypeResolver";

        /// <summary>
        /// Defers to the known-type resolver first; only names in the private namespace fall back
        /// to a type lookup.
        /// </summary>
        public override Type ResolveName(string typeName,
                                         string typeNamespace,
                                         Type declaredType,
                                         DataContractResolver knownTypeResolver)
        {
            var type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
            // typeName was encoded from an assembly-qualified name by TryResolveType, so decoding
            // gives what Type.GetType needs; a type that cannot be loaded gives null.
            if (type == null &&
                string.Equals(typeNamespace, unexpectedDataTypeNamespace, StringComparison.Ordinal))
            {
                // Serializer supports a user defined Type so decode the type name for all
                // unrecognized data contracts.
                type = Type.GetType(XmlConvert.DecodeName(typeName), false, false);
            }

            return type;
        }

        public override bool TryResolveType(Type type,
                                            Type declaredType,
                                            DataContractResolver knownTypeResolver,
                                            out XmlDictionaryString typeName,
                                            out XmlDictionaryString typeNamespace)
        {
            // Null is passed as the next resolver so the known-type resolver does not call back
            // into this one.
            var resolved = knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
            if (!resolved)
            {
                var xmlDictionary = new XmlDictionary();
                // EncodeLocalName escapes characters not valid in an XML name, such as commas and
                // spaces, so the full type name survives on the wire.
                typeName = xmlDictionary.Add(XmlConvert.EncodeLocalName(type.AssemblyQualifiedName));
                typeNamespace = xmlDictionary.Add(unexpectedDataTypeNamespace);
            }

            // Always return true as this prevents exceptions to be thrown when an
            // unknown data type is attempted to be deserialized into new assembly.
            return true;
        }
    }
}
