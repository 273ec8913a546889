/*
 * A thin C# handle for an XMPP connection, whose real work goes through XMPPBridge. connect()
 * captures the calling thread's SynchronizationContext and starts a new background thread, which
 * passes this client and that context to the bridge. isconnected has an internal setter, so code
 * in this assembly outside the class can update it. sendMessage forwards only while isconnected is
 * true. Callers fill the public delegate fields before connecting; GlobalListener assigns all six
 * and sets them back to null before calling disConnect.
 */
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

namespace XMPP {
	public class XMPPClient {
		/// <summary>
		/// GlobalListener stays quiet on ConnUserDisconnected, shows the kick-out window on
		/// ConnStreamError, and offers a retry for every other value.
		/// </summary>
		public enum ConnectionError {
			ConnNoError,
			ConnStreamError,		/* a stream '<error>' occurred	*/
			ConnStreamVersionError,	/* the incoming stream's version is not supported or missing */
			ConnStreamClosed,
			ConnProxyAuthRequired,	/* proxy authentication required */
			ConnProxyAuthFailed,	/* proxy authentication failed */
			ConnProxyNoSupportedAuth, /* no support auth mecahnisms available */
			ConnIoError,
			ConnParseError,
			ConnConnectionRefused,
			ConnDnsError,
			ConnOutOfMemory,
			ConnNoSupportedAuth,	/* the auth mechanisms the server offers are not supported */
			ConnTlsFailed,			/* the tls handshake faild */
			ConnTlsNotAvailable,	/* tls is not supported by the server */
			ConnCompressionFailed,	/* uncompressing of the stream failed */
			ConnAuthenticationFailed,	/* authentication failed */
			ConnUserDisconnected,	/* the user to forced to disconnect */
			ConnNotConnected,		/* there is no active connection */
		}
		/// <summary>
		/// Each value is a distinct single bit (1, 2, 4 … 32), although the enum has no [Flags]
		/// attribute.
		/// </summary>
		public enum MessageType {
			Chat = 0x01,
			Error = 0x02,
			Groupchat = 0x04,
			Headline = 0x08,
			Normal = 0x10,
			Invalid = 0x20,
		}
		/// <summary>
		/// Config is a struct, so the constructor stores a copy, and later edits to the caller's
		/// Config do not reach the client.
		/// </summary>
		public struct Config {
			public string host;
			public int port;
			public string username;
			public string password;
			public string resource;
		}
		private string pidentifier;
		private bool pisconnected;
		private Config pconfig;
		private bool pdebug;
		private int pmaxReConnectCount;

		public string identifier {
			get { return pidentifier; }
			private set { pidentifier = value; }
		}
		public bool isconnected {
			get { return pisconnected; }
			internal set { pisconnected = value; }
		}
		public Config config {
			get { return pconfig; }
			private set { pconfig = value; }
		}
		public bool debug {
			get { return pdebug; }
			set { pdebug = value; }
		}
		public int maxReConnectCount {
			get { return pmaxReConnectCount; }
			private set { pmaxReConnectCount = value; }
		}

		/// <summary>
		/// identifier joins host, username, port and resource with no separators. For example, host
		/// "h", user "Jack_5", port 5004 and resource "unity" give "hJack_55004unity". This
		/// overload leaves maxReConnectCount at 0.
		/// </summary>
		public XMPPClient (Config config) {
			this.config = config;
			StringBuilder builder = new StringBuilder ();
			builder.Append (config.host);
			builder.Append (config.username);
			builder.Append (config.port);
			builder.Append (config.resource);
			identifier = builder.ToString ();
			isconnected = false;
			maxReConnectCount = 0;
		}

		/// <summary>
		/// Same as the first constructor, except that the reconnect limit is taken from the caller;
		/// GlobalListener passes 10.
		/// </summary>
		public XMPPClient (Config config,int maxReConnectCount) {
			this.config = config;
			StringBuilder builder = new StringBuilder ();
			builder.Append (config.host);
			builder.Append (config.username);
			builder.Append (config.port);
			builder.Append (config.resource);
			identifier = builder.ToString ();
			isconnected = false;
			this.maxReConnectCount = maxReConnectCount;
		}

		private SynchronizationContext uiContext;
		private Thread connectThread;

		/// <summary>
		/// This must run on the thread that should own the results. On Unity's main thread, Current
		/// is Unity's context; elsewhere it may be null. Each call starts a new thread and
		/// overwrites connectThread, and GlobalListener's retry path calls connect again on the
		/// same client.
		/// </summary>
		public void connect () {
			uiContext = SynchronizationContext.Current;
			connectThread = new Thread (asyncConnect);
			connectThread.Priority = ThreadPriority.AboveNormal;
			connectThread.Start ();
		}

		void asyncConnect () {
			XMPPBridge.xmppClientConnect (this, uiContext);
		}

		/// <summary>
		/// Runs on the caller's thread, not on the connect thread.
		/// </summary>
		public void disConnect () {
			XMPPBridge.xmppClientDisConnect (this);
		}

		/// <summary>
		/// While isconnected is false, the message is dropped without an error.
		/// </summary>
		public void sendMessage (string message) {
			if (isconnected) {
				XMPPBridge.xmppClientSendMessage (this, message);
			}
		}

		public delegate void XMPPClientConnectCallback (XMPPClient client);
		public delegate void XMPPClientConnectFailCallback (XMPPClient client,ConnectionError error);
		public delegate void XMPPClientReceivedMessageCallback (XMPPClient client,string message,string username,MessageType type);
		public delegate void XMPPClientDisConnectCallback (XMPPClient client,ConnectionError error);
		public delegate void XMPPClientReConnectingCallback (XMPPClient client);
		public delegate void XMPPClientReConnectedCallback (XMPPClient client);
		public XMPPClientConnectCallback connectCallback;
		public XMPPClientConnectFailCallback connectFailCallback;
		public XMPPClientReceivedMessageCallback receivedMessageCallback;
		public XMPPClientDisConnectCallback disConnectCallback;
		public XMPPClientReConnectingCallback reConnectingCallback;
		public XMPPClientReConnectedCallback reConnectedCallback;
	}
}
