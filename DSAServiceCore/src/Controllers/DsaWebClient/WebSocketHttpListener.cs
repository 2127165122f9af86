/*
 * Accepts TCP clients on the loopback port, upgrades each one with a hand-built WebSocket
 * handshake, and keeps its stream in a shared list that SendTextAsync broadcasts to.
 * AcceptClientsAsync loops on the thread pool and hands each connection to ServeClientAsync, which
 * keeps it open by reading until the client closes or fails. Every access to _clients happens
 * under a lock on the list. Sends work on a snapshot, so a slow client never holds the lock.
 * StopListening stops accepting and disposes every registered stream.
 */
namespace DSAServiceCore.Controllers.DsaWebClient
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Intel.DSA.CommonCore.Controllers.Computer;

    /// <summary>
    /// The web UI's WebSocket on localhost. HttpListener has no WebSockets under Mono (nor on
    /// Windows 7), so this does the RFC 6455 handshake and text frames itself on a TcpListener.
    /// </summary>
    public class WebSocketHttpListener
    {
        public const int Port = 28387;
        /// <summary>
        /// Fixed value from the WebSocket standard, appended to the client's key before hashing to
        /// form Sec-WebSocket-Accept.
        /// </summary>
        private const string WebSocketGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        /// <summary>
        /// Streams of clients whose handshake has completed. The list itself is the lock object.
        /// </summary>
        private readonly List<Stream> _clients = new List<Stream>();
        private TcpListener _listener;

        public bool StartListening()
        {
            try
            {
                _listener = new TcpListener(IPAddress.Loopback, Port);
                _listener.Start();
                Task.Run(AcceptClientsAsync);
                return true;
            }
            catch (Exception e)
            {
                Global.Logging?.TraceError("WebSocket listener failed to start", e, GetType(), nameof(StartListening));
                return false;
            }
        }

        public void StopListening()
        {
            // Stopping the listener makes the pending accept throw, which ends AcceptClientsAsync.
            // Disposing the streams makes each ServeClientAsync read fail, so it removes its
            // stream and disposes its TcpClient.
            _listener?.Stop();
            lock (_clients)
            {
                _clients.ForEach(client => client.Dispose());
                _clients.Clear();
            }
        }

        /// <summary>
        /// Sends one text message to every connected client; a client that fails is dropped.
        /// </summary>
        public async Task SendTextAsync(string text)
        {
            byte[] payload = Encoding.UTF8.GetBytes(text);
            var frame = new MemoryStream();
            // 0x81 sets FIN and opcode 1 (text), so the whole message goes out as one frame. The
            // frame is unmasked, as frames sent by a server are.
            frame.WriteByte(0x81);
            // Lengths below 126 fit in the 7-bit length field, so 20 bytes gives the byte 20. From
            // 126 up, the marker 126 is followed by a big-endian 16-bit length, so 300 bytes gives
            // 126, 1, 44.
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }

            frame.Write(payload, 0, payload.Length);
            byte[] frameBytes = frame.ToArray();
            Stream[] clients;
            lock (_clients)
            {
                // The snapshot is taken under the lock so that the awaited writes run without
                // holding it, and Remove can change the list in the meantime.
                clients = _clients.ToArray();
            }

            foreach (Stream client in clients)
            {
                try
                {
                    await client.WriteAsync(frameBytes, 0, frameBytes.Length);
                }
                catch (Exception)
                {
                    // A client that cannot take the frame only leaves the list here, and its
                    // stream is not disposed by this method.
                    Remove(client);
                }
            }
        }

        private async Task AcceptClientsAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    // Thrown once StopListening stops the listener, which ends the accept loop.
                    return;
                }

                // Each client is served on its own task, so a slow handshake does not hold up
                // accepting the next connection.
                _ = Task.Run(() => ServeClientAsync(client));
            }
        }

        private async Task ServeClientAsync(TcpClient client)
        {
            Stream stream = client.GetStream();
            try
            {
                string request = await ReadRequestAsync(stream);
                // Multiline makes ^ match at each header line, and the key is the first run of
                // non-space characters after the colon. A request without this header gets 400,
                // and the finally block then closes it.
                Match key = Regex.Match(request, @"^Sec-WebSocket-Key:\s*(\S+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                if (!key.Success)
                {
                    byte[] refusal = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                    await stream.WriteAsync(refusal, 0, refusal.Length);
                    return;
                }

                string accept;
                using (SHA1 sha1 = SHA1.Create())
                {
                    // The accept value is the Base64 of the SHA-1 of the key followed by the GUID,
                    // and the browser checks it before it opens the socket.
                    accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Groups[1].Value + WebSocketGuid)));
                }

                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                    "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);
                lock (_clients)
                {
                    // The stream is added only after the 101 response is written, so no broadcast
                    // frame can reach the client ahead of the handshake reply.
                    _clients.Add(stream);
                }

                // The web UI only listens; what it sends is read and dropped until it closes.
                var buffer = new byte[4096];
                // Only the first byte of each read is examined, and opcode 8 in its low four bits
                // marks a close frame. End of stream or a close frame ends the loop.
                while (await stream.ReadAsync(buffer, 0, buffer.Length) > 0 && (buffer[0] & 0x0F) != 0x08)
                {
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs after a refusal, a close or any exception, so the stream always leaves
                // the list and the socket is released.
                Remove(stream);
                client.Dispose();
            }
        }

        private static async Task<string> ReadRequestAsync(Stream stream)
        {
            var request = new StringBuilder();
            var buffer = new byte[1];
            // Reads one byte at a time so that nothing after the blank line ending the headers is
            // consumed. It stops at that blank line, at 16384 characters, or when the stream ends,
            // and each byte becomes one char.
            while (!request.ToString().EndsWith("\r\n\r\n") && request.Length < 16384 && await stream.ReadAsync(buffer, 0, 1) == 1)
            {
                request.Append((char)buffer[0]);
            }

            return request.ToString();
        }

        private void Remove(Stream client)
        {
            lock (_clients)
            {
                _clients.Remove(client);
            }
        }
    }

    /// <summary>
    /// The listener for Windows 7, whose HTTP.sys has no WebSockets; the TcpListener-based
    /// listener serves there as it is.
    /// </summary>
    public class Win7WebSocketHttpListener : WebSocketHttpListener
    {
    }
}
