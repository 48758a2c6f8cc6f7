// Stand-in for websocket-sharp (with the game's StatusCode patch): a WebSocket client over the
// framework's ClientWebSocket. ConnectAsync/CloseAsync return at once; OnOpen, OnMessage, OnError
// and OnClose are raised on a worker thread, as websocket-sharp does. StatusCode is the HTTP status
// of the handshake reply ("101" when the upgrade is accepted, e.g. "404" when it is refused).
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
	public enum WebSocketState : ushort
	{
		Connecting	= 0,
		Open		= 1,
		Closing		= 2,
		Closed		= 3,
	}

	public class MessageEventArgs : EventArgs
	{
		internal MessageEventArgs(bool isText, byte[] rawData)
		{
			this.IsText = isText;
			this.RawData = rawData;
		}

		public bool IsText { get; private set; }
		public bool IsBinary { get { return !this.IsText; } }
		public byte[] RawData { get; private set; }
		/// <summary>
		/// The message as UTF-8 text.
		/// </summary>
		public string Data { get { return Encoding.UTF8.GetString(this.RawData); } }
	}

	public class CloseEventArgs : EventArgs
	{
		internal CloseEventArgs(ushort code, string reason, bool wasClean)
		{
			this.Code = code;
			this.Reason = reason;
			this.WasClean = wasClean;
		}

		public ushort Code { get; private set; }
		public string Reason { get; private set; }
		public bool WasClean { get; private set; }
	}

	public class ErrorEventArgs : EventArgs
	{
		internal ErrorEventArgs(string message, Exception exception)
		{
			this.Message = message;
			this.Exception = exception;
		}

		public string Message { get; private set; }
		public Exception Exception { get; private set; }
	}

	public class WebSocket : IDisposable
	{
		// 接続が切れた・相手が閉じなかった時のコード (RFC 6455)
		private const ushort CLOSE_ABNORMAL = 1006;
		private const int CLOSE_WAIT_MSEC = 5000;

		private readonly Uri uri;
		private readonly ClientWebSocket socket = new ClientWebSocket();
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private readonly object sendLock = new object();
		private int started;
		private int closeRaised;
		private volatile bool closeRequested;

		public event EventHandler OnOpen;
		public event EventHandler<MessageEventArgs> OnMessage;
		public event EventHandler<ErrorEventArgs> OnError;
		public event EventHandler<CloseEventArgs> OnClose;

		public WebSocket(string url, params string[] protocols)
		{
			this.uri = new Uri(url);
			this.socket.Options.CollectHttpResponseDetails = true;
			if(protocols != null)
			{
				foreach(string p in protocols)
				{
					this.socket.Options.AddSubProtocol(p);
				}
			}
			this.ReadyState = WebSocketState.Connecting;
			this.StatusCode = string.Empty;
		}

		public string Url { get { return this.uri.ToString(); } }

		public WebSocketState ReadyState { get; private set; }

		/// <summary>
		/// The HTTP status code of the handshake reply; empty until the server has answered.
		/// </summary>
		public string StatusCode { get; private set; }

		//-------------------------------------------------------------------------------------------------
		// 接続

		/// <summary>
		/// Starts connecting and returns; OnOpen follows, or OnError and then OnClose on failure.
		/// A WebSocket connects once.
		/// </summary>
		public void ConnectAsync()
		{
			if(Interlocked.Exchange(ref this.started, 1) != 0)
			{
				this.Error("This instance has already been connected.", null);
				return;
			}
			Task.Run(this.Run);
		}

		private async Task Run()
		{
			try
			{
				await this.socket.ConnectAsync(this.uri, this.cancel.Token).ConfigureAwait(false);
			}
			catch(Exception e)
			{
				this.TakeStatusCode();
				this.ReadyState = WebSocketState.Closed;
				if(!this.closeRequested)
				{
					this.Error("An error has occurred in connecting.", e);
				}
				this.Closed(CLOSE_ABNORMAL, "", false);
				return;
			}

			this.TakeStatusCode();
			this.ReadyState = WebSocketState.Open;
			this.Raise(() => this.OnOpen?.Invoke(this, EventArgs.Empty));
			if(this.closeRequested)
			{
				this.StartClose();
			}

			var buffer = new byte[8192];
			var message = new MemoryStream();
			try
			{
				while(true)
				{
					WebSocketReceiveResult r = await this.socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
					if(r.MessageType == WebSocketMessageType.Close)
					{
						if(this.socket.State == System.Net.WebSockets.WebSocketState.CloseReceived)
						{
							// The server closed first: answer it.
							await this.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
						}
						this.ReadyState = WebSocketState.Closed;
						this.Closed((ushort)(r.CloseStatus ?? WebSocketCloseStatus.Empty), r.CloseStatusDescription ?? "", true);
						return;
					}
					message.Write(buffer, 0, r.Count);
					if(r.EndOfMessage)
					{
						var args = new MessageEventArgs(r.MessageType == WebSocketMessageType.Text, message.ToArray());
						message.SetLength(0);
						this.Raise(() => this.OnMessage?.Invoke(this, args));
					}
				}
			}
			catch(Exception e)
			{
				this.ReadyState = WebSocketState.Closed;
				if(!this.closeRequested)
				{
					this.Error("An exception has occurred while receiving.", e);
				}
				this.Closed(CLOSE_ABNORMAL, "", false);
			}
		}

		private void TakeStatusCode()
		{
			int code = (int)this.socket.HttpStatusCode;
			if(code != 0)
			{
				this.StatusCode = code.ToString();
			}
		}

		//-------------------------------------------------------------------------------------------------
		// 送信・切断

		/// <summary>
		/// Sends a text message and returns when it is sent; on a connection that is not open it
		/// raises OnError instead.
		/// </summary>
		public void Send(string data)
		{
			if(this.ReadyState != WebSocketState.Open)
			{
				this.Error("The current state of the connection is not Open.", null);
				return;
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(data);
				lock(this.sendLock)
				{
					this.socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
				}
			}
			catch(Exception e)
			{
				this.Error("An exception has occurred while sending.", e);
			}
		}

		/// <summary>
		/// Starts closing and returns; OnClose follows once the server has answered (or the wait
		/// has run out).
		/// </summary>
		public void CloseAsync()
		{
			if(this.ReadyState == WebSocketState.Closing || this.ReadyState == WebSocketState.Closed)
			{
				return;
			}
			this.closeRequested = true;
			if(this.ReadyState == WebSocketState.Connecting)
			{
				if(this.started == 0)
				{
					this.ReadyState = WebSocketState.Closed;
					Task.Run(() => this.Closed(CLOSE_ABNORMAL, "", false));
				}
				else
				{
					this.cancel.Cancel();
				}
				return;
			}
			this.StartClose();
		}

		private void StartClose()
		{
			this.ReadyState = WebSocketState.Closing;
			Task.Run(async () =>
			{
				try
				{
					await this.socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
				}
				catch(Exception)
				{
					// The receive loop sees the broken connection and reports the close.
				}
				await Task.Delay(CLOSE_WAIT_MSEC).ConfigureAwait(false);
				if(this.closeRaised == 0)
				{
					this.socket.Abort();
				}
			});
		}

		public void Dispose()
		{
			this.CloseAsync();
		}

		//-------------------------------------------------------------------------------------------------
		// イベント

		private void Closed(ushort code, string reason, bool wasClean)
		{
			if(Interlocked.Exchange(ref this.closeRaised, 1) != 0)
			{
				return;
			}
			var args = new CloseEventArgs(code, reason, wasClean);
			this.Raise(() => this.OnClose?.Invoke(this, args));
		}

		private void Error(string message, Exception e)
		{
			var args = new ErrorEventArgs(message, e);
			this.Raise(() => this.OnError?.Invoke(this, args));
		}

		// A handler's exception is written out and does not stop the connection.
		private void Raise(Action a)
		{
			try
			{
				a();
			}
			catch(Exception e)
			{
				Console.Error.WriteLine("WebSocket: an exception in an event handler: " + e);
			}
		}
	}
}
