using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Milarex.Libraries.WCFSupport
{
    /// <summary>
    /// A message inspector that marshalls exceptions so abstract types can be returned in SoapFault
    /// responses from a service call. This should be used in a request response WCF service context.
    /// </summary>
    public class ExceptionMarshallingMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Turns a fault reply into a thrown exception on the client when the fault carries a
        /// readable exception; other replies pass through unchanged.
        /// </summary>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply.IsFault)
            {
                // A message body can be read only once, so the fault is buffered: one copy is
                // parsed here and a fresh copy replaces reply for the framework.
                var buffer = reply.CreateBufferedCopy(int.MaxValue);
                var faultReply = buffer.CreateMessage();
                reply = buffer.CreateMessage(); // Need this to make it readable by the WCF framework

                var exceptionData = UnpackExceptionObject(faultReply);
                if (exceptionData != null)
                {
                    // Stores the remote stack trace in the exception so the throw below does not
                    // replace it.
                    PreserveStackTrace(exceptionData);
                    throw exceptionData;
                }
            }
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            return null;
        }

        /// <summary>
        /// Reads the object data stored in the fault message. The soap message soap:Detail contains
        /// the serialized exception type as soap:Value and the following element where the related
        /// localName == Detail contains the serialized description of the exception that was thrown,
        /// if there is no additional element where localName == Detail, null is returned.
        /// </summary>
        /// <param name="reply">An incoming fault message.</param>
        /// <returns>An exception object or null if the exception could not be deserialized.</returns>
        static Exception UnpackExceptionObject(Message reply)
        {
            object exceptionObject = null;
            using (var fr = reply.GetReaderAtBodyContents())
            {
                var eof = false;
                var detailFound = false;
                var actionNotSupported = false;
                // Scans elements in document order and stops at the first Detail with a child
                // node, or at the end of the body.
                while (!detailFound && !eof)
                {
                    eof = !fr.Read();
                    if (eof)
                        break;

                    if (fr.NodeType != XmlNodeType.Element)
                        continue;

                    switch (fr.LocalName)
                    {
                        case "Detail":
                            // Read moves onto the Detail's first child, where deserialization
                            // starts; false means end of input and ends the scan.
                            detailFound = fr.Read();
                            break;
                        case "Value":
                            // Try to create exception type if it is not Action not supported
                            var exceptionType = fr.ReadElementContentAsString();
                            // Only a Value met before Detail is checked, since the scan stops at
                            // Detail.
                            if (exceptionType == "a:ActionNotSupported")
                            {
                                // NOTE if the ServiceBehaviour sets suppress exception detail to true we
                                // are unable to get the exception type. This will mean that
                                // we cannot find the exception type to derserialize to, therefore
                                // we will create an exception in place of the derserialized exception.
                                actionNotSupported = true;
                            }
                            break;
                    }
                }

                // No Detail means no exception data, so the fault is left to the framework.
                if (!detailFound)
                    return null;

                if (actionNotSupported)
                {
                    // This is the same exception type created by the framework.
                    // Note: because HTTP implements a Client server relationship,
                    // it is not possible to avoid this exception to be thrown, so
                    // this attempts to keep the exception types the same as if
                    // TCP/IP is used as the transport stream.
                    exceptionObject =
                        new NotSupportedException(fr.ReadElementContentAsString());
                }
                else
                {
                    // Try to deserialize the exception object, creating no type but those an exception is made of.
                    var exceptionDeserializer = new NetDataContractSerializer { Binder = new ExceptionBinder() };

                    // Type not available in loaded assemblies will throw FileNotFoundException (dll not found by name)
                    // or, from the binder, SerializationException, as will a type that is not part of an exception.
                    try
                    {
                        exceptionObject = exceptionDeserializer.ReadObject(fr);
                    }
                    catch (FileNotFoundException)
                    {
                        return null; // This object type cannot be deserialized, it is unknown.
                    }
                    catch (SerializationException)
                    {
                        return null; // This object type is unknown, or may not be deserialized.
                    }
                }

            }
            // A payload that deserialized to a non-exception gives null, which the caller treats
            // as nothing to rethrow.
            return exceptionObject as Exception;
        }

        /// <summary>
        /// Allows Rethrowing of exception and preserving the stack trace.
        /// </summary>
        /// <param name="exception"></param>
        private static void PreserveStackTrace(Exception exception)
        {
            // With references to http://stackoverflow.com/questions/731538/preserving-stack-trace-when-rethrowing-exceptions
            MethodInfo preserveStackTrace = exception.GetType().GetMethod(
                "InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
            // The method is non-public and found by name; when absent, the exception is thrown
            // without the preserved trace.
            if (preserveStackTrace != null) preserveStackTrace.Invoke(exception, null);
        }

        /// <summary>
        /// Binds the types an exception is made of: exception types, the dictionary of
        /// <see cref="Exception.Data"/>, primitive values and byte arrays. Any other type named by
        /// the fault is refused with a <see cref="SerializationException"/>, so it is never created.
        /// </summary>
        private class ExceptionBinder : SerializationBinder
        {
            /// <summary>
            /// Taken from a live instance because the dictionary type behind Exception.Data is not
            /// public.
            /// </summary>
            private readonly Type _exceptionDataType = new Exception().Data.GetType();

            public override Type BindToType(string assemblyName, string typeName)
            {
                // The serializer names the core library's assembly "0".
                var type = Type.GetType(typeName + ", " + (assemblyName == "0" ? typeof(object).Assembly.FullName : assemblyName), false);
                // Allowed: exception types, the Data dictionary, any type whose TypeCode is not
                // Object, and byte[]. Names that do not resolve are refused as well.
                if (type == null || !(typeof(Exception).IsAssignableFrom(type) || type == _exceptionDataType ||
                                      Type.GetTypeCode(type) != TypeCode.Object || type == typeof(byte[])))
                    throw new SerializationException("Type '" + typeName + "' is not part of an exception.");
                return type;
            }
        }
    }
}
