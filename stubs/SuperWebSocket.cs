// Replacement of SuperWebSocket and SuperSocket.SocketBase, which no registry serves here: the members
// Talrovo.cs calls, handed on to WebSocketSharp-netstandard's server (path "/", one session a connection).
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
}

namespace SuperWebSocket
{
    public class WebSocketSession : WebSocketBehavior
    {
        internal WebSocketServer Server;

        public new void Send(string message)
        {
            base.Send(message);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                Server.OnMessage(this, e.Data);
            }
        }
    }

    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;

        public event SuperSocket.SocketBase.SessionHandler<WebSocketSession, string> NewMessageReceived;

        public bool Setup(string ip, int port)
        {
            server = new WebSocketSharp.Server.WebSocketServer(System.Net.IPAddress.Parse(ip), port);
            server.AddWebSocketService<WebSocketSession>("/", () => new WebSocketSession { Server = this });
            return true;
        }

        internal void OnMessage(WebSocketSession session, string message)
        {
            var handler = NewMessageReceived;
            if (handler != null)
            {
                handler(session, message);
            }
        }

        public bool Start()
        {
            try
            {
                server.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
