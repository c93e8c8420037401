/*
 * Opens a TLS byte stream to a server through a relay, then pumps received bytes to the base
 * class. Open posts credentials to an authentication server and pulls the relay host and token out
 * of the JSON reply by regex. It then connects and authenticates TLS to the relay, sends a JSON
 * connect command, waits for one reply read, and only then starts the asynchronous read loop.
 * Reads share one 4 KB buffer and each completed read queues the next, while writes are serialized
 * by a lock. Close and Dispose clear the stream field atomically, so later writes throw and the
 * read loop stops queuing.
 */
namespace Ace.Communication
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Net.Security;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Ace.UHS;

    /// <summary>
    ///   Represents a bidirectional byte-stream communication channel to Ace server via UHS cloud.
    /// </summary>
    public class UhsCommunicationChannel :
        AbstractCommunicationChannel
    {
        private readonly UhsCloud _cloud;
        private readonly TcpClient _client;
        /// <summary>
        /// Null until Open builds the TLS stream, and null again after DisposeStream. Write and
        /// BeginReceive copy it into a local before use.
        /// </summary>
        private Stream _stream;
        private readonly object _writingLock = new object();
        /// <summary>
        /// One buffer serves both the handshake reply read in Open and every asynchronous read. Its
        /// bytes are valid for DataReceived only until the next read is queued after that call
        /// returns.
        /// </summary>
        private readonly byte[] _buffer = new byte[1024 * 4];

        /// <summary>
        ///   Initializes a new instance of the <see cref="UhsCommunicationChannel"/> class.
        /// </summary>
        public UhsCommunicationChannel(UhsCloud cloud)
            : this(cloud, null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="UhsCommunicationChannel"/> class.
        /// </summary>
        /// <param name="cloud">UHS cloud to be used.</param>
        /// <param name="client">Client to be used.</param>
        public UhsCommunicationChannel(UhsCloud cloud, TcpClient client)
        {
            _cloud = cloud;
            // When no client is given, a new unconnected TcpClient is created. Close and Dispose
            // close whichever client is held.
            _client = client ?? new TcpClient();
        }

        /// <summary>
        ///   Establishes connection to Ace server via UHS cloud.
        /// </summary>
        /// <param name="serialNumber">Ace server serial number.</param>
        /// <param name="passcode">Ace server passcode.</param>
        /// <param name="port">TCP port to relay the connection to.</param>
        public void Open(string serialNumber, string passcode, int port)
        {
            // A non-success HTTP status makes WebClient throw here, so the error parsing below
            // only sees replies that succeeded but lack the expected fields.
            var authResponse = new WebClient().UploadValues(_cloud.AuthServer, @"POST", _cloud.PrepareAuthenticationParams(serialNumber, passcode));
            var jsonAuthResponse = Encoding.UTF8.GetString(authResponse);

            // NOTE: Extremely ugly JSON parsing will follow
            var relayServer = Unquote(jsonAuthResponse, "relayServer");
            var token = Unquote(jsonAuthResponse, "token");

            // An absent or empty relay host or token counts as a failed login. The reply is then
            // searched for an error id and description to build the exception.
            if(string.IsNullOrEmpty(relayServer) || string.IsNullOrEmpty(token))
            {
                // NOTE: Let's try to find a user friendly error message to present to the user
                string errorId = null;
                string errorMessage = null;

                if(!string.IsNullOrEmpty(jsonAuthResponse) && jsonAuthResponse.IndexOf(@"""error""") >= 0)
                {
                    // The id is taken only when it is quoted and made of lowercase hex digits and
                    // hyphens. Otherwise errorId stays null and no Data entry is added.
                    var unquactor = new Regex(@"\s*""error""\s*:\s*""([a-f0-9\-]+)\s*""", RegexOptions.Singleline);
                    var match = unquactor.Match(jsonAuthResponse);
                    errorId = match.Success ? match.Groups[1].Value : null;
                    errorMessage = Unquote(jsonAuthResponse, "errorDescription");
                }
                
                // Without a description the message falls back to "Unauthorized".
                var ex = new WebException(errorMessage ?? @"Unauthorized", WebExceptionStatus.ProtocolError);
                if(!string.IsNullOrEmpty(errorId))
                {
                    ex.Data.Add(@"errorID", errorId);
                }

                throw ex;
            }

            var disconnect = false;
            try
            {
                // Set inside the try so any exception from Connect through BeginReceive closes the
                // client in the finally block. It turns false only when the relay answers the
                // connect command with at least one byte.
                disconnect = true;
                _client.Connect(relayServer, _cloud.RelayPort);
                var sslStream = new SslStream(_client.GetStream(), false, _cloud.ValidateServerCertificate);
                _stream = sslStream;
                sslStream.AuthenticateAsClient(relayServer);

                var connectCommand = Stringize(serialNumber, port, token);
                var buffer = Encoding.UTF8.GetBytes(connectCommand);
                _stream.Write(buffer, 0, buffer.Length);
                // The content of the relay's first reply is not examined; only end of stream (zero
                // bytes) is treated as refusal.
                disconnect = _stream.Read(_buffer, 0, _buffer.Length) == 0;

                if(disconnect)
                {
                    throw new InvalidDataException(@"Unauthorized");
                }

                // The read loop starts after the handshake reply has been consumed, so that reply
                // never reaches DataReceived.
                BeginReceive();
            }
            finally
            {
                if(disconnect)
                {
                    Close();
                }
            }
        }

        /// <summary>
        ///   Closes the communication channel.
        /// </summary>
        public void Close()
        {
            // The field is copied before the null check because DisposeStream may clear it from
            // another thread.
            var stream = _stream;
            if(stream != null)
            {
                stream.Close();
            }
            _client.Close();
            // Clearing the field makes later Write calls throw IOException and stops BeginReceive
            // from queuing more reads.
            DisposeStream();
        }

        /// <summary>
        ///   Writes a block of bytes to the stream.
        /// </summary>
        /// <param name="buffer">The buffer containing bytes.</param>
        /// <param name="offset">A zero-based offset to read bytes from.</param>
        /// <param name="count">The number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            var stream = _stream;
            if(stream == null)
            {
                throw new IOException(ErrorMessages.ajb());
            }
            // The lock keeps concurrent writers from interleaving their bytes in the TLS stream.
            // Reads take no lock.
            lock(_writingLock)
            {
                stream.Write(buffer, offset, count);
            }
        }

        /// <summary>Releases the unmanaged resources used by an instance of the <see cref="T:System.ComponentModel.Component" /> class and optionally releases the managed resources.</summary>
        /// <param name="explicitDispose"><see langword="true" /> to release both managed and unmanaged resources; <see langword="false" /> to release only unmanaged resources.</param>
        protected override void Dispose(bool explicitDispose)
        {
            try
            {
                // Only explicit disposal releases the client and stream. base.Dispose still runs
                // in the finally block if that throws.
                if(explicitDispose)
                {
                    ((IDisposable) _client).Dispose();
                    DisposeStream();
                }
            }
            finally
            {
                base.Dispose(explicitDispose);
            }
        }

        /// <summary>
        /// Finds the first "name" : "value" pair anywhere in the text, ignoring nesting. The
        /// captured value ends at the first double quote character. Returns null when there is no
        /// match.
        /// </summary>
        private static string Unquote(string json, string name)
        {
            var unquactor = new Regex(@"\s*""" + Regex.Escape(name) + @"""\s*:\s*""([^""]*)\s*""", RegexOptions.Singleline);
            var match = unquactor.Match(json);
            return Unquote(match.Success ? match.Groups[1].Value : null);
        }

        private static string Unquote(string source)
        {
            if(string.IsNullOrEmpty(source))
            {
                return source;
            }

            var unicodeNsulator = new Regex(@"\\u[0-9a-fA-F]{4}", RegexOptions.Singleline);

            // process escaped Unicode characters first
            var unicodeMatches = unicodeNsulator.Matches(source);

            for(var i = unicodeMatches.Count - 1; i >= 0; i--)
            {
                var match = unicodeMatches[i];
                var index = match.Index;
                var character = match.Value;

                switch(character)
                {
                    case @"\u0022":
                        source = source.Remove(index, 1);
                        break;
                    case @"\u000a":
                        source = source.Remove(index, 2).Insert(index, @"\n");
                        break;
                    case @"\u000d":
                        source = source.Remove(index, 2).Insert(index, @"\r");
                        break;
                    case @"\u0009":
                        source = source.Remove(index, 2).Insert(index, @"\t");
                        break;
                    case @"\u0008":
                        source = source.Remove(index, 2).Insert(index, @"\b");
                        break;
                    case @"\u005c":
                        source = source.Remove(index, 1);
                        break;
                    case @"\u000c":
                        source = source.Remove(index, 2).Insert(index, @"\f");
                        break;
                    default:
                        // NOTE: Leave all other characters intact
                        var actualCharacter = (char) int.Parse(match.Value.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                        source = source.Remove(index, 6).Insert(index, actualCharacter.ToString());
                        break;
                }
            }

            return source;
        }

        private static string Quote(string value)
        {
            var result = new StringBuilder();

            foreach(var character in value)
            {
                switch(character)
                {
                    case '"':
                        result.Append(@"\""");
                        break;
                    case '\b':
                        result.Append(@"\b");
                        break;
                    case '\f':
                        result.Append(@"\f");
                        break;
                    case '\n':
                        result.Append(@"\n");
                        break;
                    case '\r':
                        result.Append(@"\r");
                        break;
                    case '\t':
                        result.Append(@"\t");
                        break;
                    case '\\':
                        result.Append(@"\\");
                        break;
                    default:
                        if(character < 0x20 || character > 0x7f)
                        {
                            result.AppendFormat(@"\u{0:x4}", (int) character);
                        }
                        else
                        {
                            result.Append(character);
                        }
                        break;
                }
            }

            return result.ToString();
        }

        private static string Stringize(string id, int port, string token)
        {
            // Doubled braces produce literal braces. For example, id A1, port 80 and token t give
            // {"id" : "A1", "port" : 80, "token" : "t"}. The port is written unquoted as a number.
            return string.Format(@"{{""id"" : ""{0}"", ""port"" : {1}, ""token"" : ""{2}""}}", Quote(id), port,
                                 Quote(token));
        }

        private void DisposeStream()
        {
            // Interlocked.Exchange hands the stream to only one caller among Close and Dispose, so
            // this path disposes it at most once.
            var streamToDispose = Interlocked.Exchange(ref _stream, null);
            if(streamToDispose != null)
            {
                streamToDispose.Dispose();
            }
        }

        private void DataReceivedEventHandler(IAsyncResult ar)
        {
            try
            {
                // The stream comes from AsyncState, not the field, so EndRead goes to the stream
                // that started the read even if Close has since cleared the field.
                var stream = (ar.AsyncState as Stream);
                var bytesRead = stream.EndRead(ar);
                // A zero-byte read, which means the remote end closed, ends the loop without
                // calling DataReceived or ForwardException.
                if(bytesRead > 0)
                {
                    DataReceived(_buffer, 0, bytesRead);
                    BeginReceive();
                }
            }
            catch(Exception ex)
            {
                // Exceptions from EndRead, from DataReceived, or from queuing the next read all go
                // to ForwardException rather than propagating on the callback thread.
                ForwardException(ex);
            }
        }

        /// <summary>
        /// At most one read is outstanding at a time, because the next one is queued only from the
        /// handler after data has been delivered. This is what lets every read share _buffer.
        /// </summary>
        private void BeginReceive()
        {
            var stream = _stream;
            if(stream != null)
            {
                stream.BeginRead(_buffer, 0, _buffer.Length, DataReceivedEventHandler, stream);
            }
        }
    }
}
