using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization;

namespace P2NCommonLib.P2NRemoting
{
    internal delegate void AsyncDelegate(IClientChannelSinkStack sinkStack);

    /// <summary>
    /// One remoting message as it crosses the link: the object URI, the transport headers and the
    /// body, kept as bytes so that the whole can be serialized.
    /// </summary>
    [Serializable]
    public class ChannelP2NData
    {
        public string URI;
        public ITransportHeaders header;
        private byte[] body;

        public ChannelP2NData(string URI, ITransportHeaders headers, Stream stream)
        {
            this.URI = URI;
            header = headers != null ? headers : new TransportHeaders();
            MemoryStream copy = new MemoryStream();
            if (stream != null)
                stream.CopyTo(copy);
            body = copy.ToArray();
        }

        public Stream stream
        {
            get { return new MemoryStream(body, false); }
        }
    }

    /// <summary>
    /// Reads back only the types that a ChannelP2NData carries (its transport headers and their
    /// collections); any other type in the bytes from the link is refused.
    /// </summary>
    internal sealed class ChannelP2NDataBinder : SerializationBinder
    {
        private static readonly Type[] allowed = { typeof(ChannelP2NData), typeof(TransportHeaders), typeof(Hashtable),
            typeof(ArrayList), typeof(DictionaryEntry), typeof(CaseInsensitiveComparer),
            typeof(CaseInsensitiveHashCodeProvider), typeof(CompareInfo) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            string assembly = new AssemblyName(assemblyName).Name;
            foreach (Type type in allowed)
                if (type.FullName == typeName && type.Assembly.GetName().Name == assembly)
                    return type;
            throw new SerializationException("Type not allowed on the link: " + typeName);
        }
    }

    internal static class P2NChannelHelper
    {
        /// <summary>
        /// Splits "scheme://host:port/uri" into the scheme and "host:port/uri".
        /// </summary>
        public static string Parse(string url, out string scheme)
        {
            int pos = url.IndexOf("://");
            if (pos == -1)
            {
                scheme = null;
                return url;
            }
            scheme = url.Substring(0, pos);
            return url.Substring(pos + 3);
        }
    }

    public class P2NRemotingException : Exception
    {
        public P2NRemotingException(string message) : base(message)
        {
        }
    }

    public class P2NClientRemotingException : P2NRemotingException
    {
        public P2NClientRemotingException(string message) : base(message)
        {
        }
    }

    public class P2NServerRemotingException : P2NRemotingException
    {
        public P2NServerRemotingException(string message) : base(message)
        {
        }
    }
}
