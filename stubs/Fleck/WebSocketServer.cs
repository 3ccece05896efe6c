// Replacement for Fleck (not served here), with only what the program calls. The WebSocket
// protocol is handed on to the served websocket-sharp package; this maps its sessions onto
// Fleck's connection callbacks.
using System;
using System.Net;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        void Send(string message);
    }

    public class WebSocketServer
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        /// <summary>
        /// Listens on the address and port of the location, e.g. "ws://0.0.0.0:8181".
        /// </summary>
        public WebSocketServer(string location)
        {
            Uri uri = new Uri(location);
            server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(uri.Host), uri.Port);
        }

        /// <summary>
        /// config runs once for each client that connects, before any of its callbacks fire.
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Session>("/", session => config(session.Connection));
            server.Start();
        }
    }

    class WebSocketConnection : IWebSocketConnection
    {
        public Action OnOpen { get; set; } = () => { };
        public Action OnClose { get; set; } = () => { };
        public Action<string> OnMessage { get; set; } = message => { };
        public Action<Exception> OnError { get; set; } = exception => { };
        public Session Session { get; set; }

        public void Send(string message)
        {
            Session.SendText(message);
        }
    }

    class Session : WebSocketBehavior
    {
        public WebSocketConnection Connection { get; }

        public Session()
        {
            Connection = new WebSocketConnection { Session = this };
        }

        public void SendText(string message)
        {
            Send(message);
        }

        protected override void OnOpen()
        {
            Connection.OnOpen();
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Connection.OnClose();
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                Connection.OnMessage(e.Data);
            }
        }

        protected override void OnError(ErrorEventArgs e)
        {
            Connection.OnError(e.Exception);
        }
    }
}
