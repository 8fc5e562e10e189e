using System;
using System.IO;
using System.Runtime.Remoting.Channels;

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
