/*
 * Checks that UnexpectedDataTypeResolver defers to the known-type resolver it is given. Otherwise
 * it names a type by its assembly-qualified name in its own namespace, so the type can be read
 * back from XML without being declared known.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;

namespace Milarex.Libraries.WCFSupport.Tests
{
    /// <summary>
    /// A plain data contract that UriOnlyResolver does not know, so it takes the fallback path.
    /// </summary>
    [DataContract]
    public class Parcel
    {
        [DataMember]
        public string Label;
    }

    public class UnexpectedDataTypeResolverTests
    {
        /// <summary>
        /// Knows only <see cref="Uri"/>, as "Link" in "urn:known".
        /// </summary>
        private class UriOnlyResolver : DataContractResolver
        {
            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                // Null tells the caller that this resolver maps no type to the name.
                return typeName == "Link" && typeNamespace == "urn:known" ? typeof(Uri) : null;
            }

            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver,
                                                out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                var dictionary = new XmlDictionary();
                typeName = type == typeof(Uri) ? dictionary.Add("Link") : null;
                typeNamespace = type == typeof(Uri) ? dictionary.Add("urn:known") : null;
                return type == typeof(Uri);
            }
        }

        [Fact]
        public void UnknownTypesTravelByTheirAssemblyQualifiedName()
        {
            var resolver = new UnexpectedDataTypeResolver();
            var known = new UriOnlyResolver();

            // Uri is known to the inner resolver, so its name and namespace are passed through
            // unchanged.
            Assert.True(resolver.TryResolveType(typeof(Uri), typeof(object), known, out var name, out var ns));
            Assert.Equal("Link", name.Value);
            Assert.Equal("urn:known", ns.Value);

            Assert.True(resolver.TryResolveType(typeof(Parcel), typeof(object), known, out name, out ns));
            // The assembly-qualified name contains commas, spaces and other characters that an XML
            // name does not allow, hence the encoding.
            Assert.Equal(XmlConvert.EncodeLocalName(typeof(Parcel).AssemblyQualifiedName), name.Value);
            Assert.Equal("http://www.vendor.example/Milarex.Libraries.WCFSupport/UnexpectedDataTypeResolver", ns.Value);

            // The i:type attribute points at the encoded name in the resolver's namespace; Label
            // sits in the default data contract namespace derived from Parcel's CLR namespace.
            var xml = "<anyType xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:u=\"" + ns.Value +
                      "\" i:type=\"u:" + name.Value + "\" xmlns=\"http://schemas.microsoft.com/2003/10/Serialization/\">" +
                      "<Label xmlns=\"http://schemas.datacontract.org/2004/07/Milarex.Libraries.WCFSupport.Tests\">box</Label></anyType>";
            var serializer = new DataContractSerializer(typeof(object), new DataContractSerializerSettings { DataContractResolver = resolver });
            // Reading as object forces the resolver to map the i:type back to Parcel.
            var parcel = Assert.IsType<Parcel>(serializer.ReadObject(XmlReader.Create(new StringReader(xml))));
            Assert.Equal("box", parcel.Label);
        }
    }
}
