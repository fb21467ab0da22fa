/*
 * Runs one HTTP-style request over a raw TcpClient as a chain of asynchronous steps: connect,
 * write the request headers, read until the blank line that ends the response headers, then read
 * the body either by Content-Length or as chunked transfer. Each step's callback is posted onto
 * the proxy's sync context, stops the running timeout timer, and returns early once _client is
 * null, which marks disposal. Each timed async operation is paired with StartTimer, so a stalled
 * step reports TimeoutException through Handler. Subclasses change the request line, the expected
 * status line, per-piece DataReceived and final DataComplete, and steer further reading with
 * DesiredFurtherAction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace ServeToMe.Server.Connection
{
	public class Connection : IDisposable
	{

		public delegate void CompletionHandler(Connection action, Exception error);

		protected Proxy.ServerProxy _serverProxy;
		protected string _requestPath;
		/// <summary>
		/// Scratch space for every socket read, also used to hold bytes moved out of _incoming
		/// while it is truncated and rewritten.
		/// </summary>
		private byte[] _buffer = null;
		/// <summary>
		/// Bytes received but not yet consumed: raw header bytes until the blank line is found,
		/// then the body or the current chunk.
		/// </summary>
		private System.IO.MemoryStream _incoming = null;
		private TcpClient _client = null;
		private NetworkStream _stream = null;

		private RegisteredWaitHandle _waitTimer = null;
		/// <summary>
		/// The handle the registered timer watches; TimeoutCallback compares against it to tell
		/// whether its timer is still the current one.
		/// </summary>
		private WaitHandle _asyncWaitHandle = null;

		private Dictionary<string, string> _responseHeaders = null;
		private bool _chunked = false;
		/// <summary>
		/// With Content-Length this is the whole body length; when chunked, 0 means a chunk-size
		/// line is needed next, otherwise it is the chunk's data length plus its trailing CRLF.
		/// </summary>
		private int _pendingChunkSize = -1;

		protected enum DesiredFurtherAction
		{
			ContinueReadingWithTimeout = 0,
			ContinueReadingIndefinitely,
			DataCompleteWithCurrentChunk,
			EndConnectionWithNullResult,
		}

		public CompletionHandler Handler { get; set; }

		public Connection(Proxy.ServerProxy serverProxy, CompletionHandler handler)
		{
			Handler = handler;
			_buffer = new byte[8192];
			_incoming = new System.IO.MemoryStream();
			_serverProxy = serverProxy;
		}

		/// <summary>
		/// Closing the client sets IsConnected to false, which every pending callback checks before
		/// touching the stream; the finalizer path releases nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				EndTimer();
				if (_client != null)
				{
					_client.Close();
					_client = null;
				}
				if (_stream != null)
				{
					_stream.Dispose();
					_stream = null;
				}
				if (_incoming != null)
				{
					_incoming.Dispose();
					_incoming = null;
				}
				_buffer = null;
			}
		}

		/// <summary>
		/// Runs on the sync context like every callback, so disposal cannot interleave with a step
		/// in progress; the IsConnected check makes a second Cancel do nothing.
		/// </summary>
		public virtual void Cancel()
		{
			_serverProxy.PostOnSyncContext((state) =>
			{
				if (IsConnected)
				{
					Dispose(true);
					GC.SuppressFinalize(this);
				}
			});
		}

		~Connection()
		{
			Dispose(false);
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			// Disposal is therefore deferred until the posted Cancel runs.
			Cancel();
		}

		#endregion

		/// <summary>
		/// Failures here, such as a malformed URL, reach Handler synchronously, which means inside
		/// the subclass constructor that called StartRequest.
		/// </summary>
		protected virtual void StartRequest(String urlString)
		{
			try
			{
				_incoming.SetLength(0);
				Uri url = new Uri(urlString);
				_requestPath = url.PathAndQuery;
				String host = url.Host;
				// detect literal ipv6 hostnames in brackets and convert them to TcpClient-friendly hostnames
				AddressFamily addressFamily = AddressFamily.InterNetwork;
				// A bracketed literal such as "[::1]" becomes "::1" on an IPv6 socket; any other
				// host uses an IPv4 socket.
				if (host.StartsWith("[") && host.EndsWith("]"))
				{
					host = host.Substring(1, host.Length - 2);
					addressFamily = AddressFamily.InterNetworkV6;
				}
				_client = new TcpClient(addressFamily);
				IAsyncResult ar = _client.BeginConnect(host, url.Port, HandleConnection, _client);
				StartTimer(ar);
			}
			catch (Exception ex)
			{
				Handler(this, ex);
			}
		}

		protected virtual int TimeoutMilliseconds
		{
			// Applies separately to each connect, write and timed read, not to the whole request.
			get { return 10000; }
		}

		protected virtual void StartTimer(IAsyncResult asyncResult)
		{
			// Clearing first keeps a single registration; the state list carries this handle so a
			// late callback from an older timer can be recognised and ignored.
			EndTimer();
			_asyncWaitHandle = asyncResult.AsyncWaitHandle;
			_waitTimer = ThreadPool.RegisterWaitForSingleObject(
				_asyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback),
				new List<Object> { this, _asyncWaitHandle }, TimeoutMilliseconds, true);
		}

		protected void EndTimer()
		{
			if (_waitTimer != null && _asyncWaitHandle != null)
			{
				_waitTimer.Unregister(_asyncWaitHandle);
				_waitTimer = null;
				_asyncWaitHandle = null;
			}
		}

		/// <summary>
		/// Runs on a thread pool thread, either when the operation's handle is signalled (timedOut
		/// false) or after TimeoutMilliseconds, so the real work is posted to the sync context.
		/// </summary>
		private static void TimeoutCallback(Object o, bool timedOut)
		{
			List<Object> items = (List<Object>)o;
			Connection action = (Connection)items[0];
			WaitHandle wh = (WaitHandle)items[1];
			action._serverProxy.PostOnSyncContext((state) =>
			{
				if (wh != action._asyncWaitHandle)
					return; // disposed
				if (!action.IsConnected)
					return; // disposed
				// resulting callbacks may dispose us
				if (timedOut)
				{
					// Handler hears the timeout before Cancel disposes the connection.
					action.Handler.Invoke(action, new TimeoutException());
					action.Cancel();
				}
				else
					action.EndTimer();
			});
		}

		protected virtual String RequestHeaders()
		{
			// The blank line at the end terminates the request headers; the User-Agent depends on
			// whether the process runs from the notification icon.
			return String.Format("GET {0} HTTP/1.1\r\nUser-Agent: {1}\r\n\r\n", _requestPath,
				Proxy.ServerProxy.RunningFromNotificationIcon() ? "ServeToMeNotificationIcon" : "ServeToMeApp");
		}

		protected virtual string ExpectedResponse()
		{
			// ParseResponseHeaders compares the first line to this exactly, so any other status,
			// for example a 404, throws InvalidDataException.
			return "HTTP/1.1 200 OK";
		}

		private void HandleConnection(IAsyncResult asyncResult)
		{
			_serverProxy.PostOnSyncContext((state) =>
			{
				EndTimer();
				if (!IsConnected)
					return; // disposed

				try
				{
					_client.EndConnect(asyncResult);
					_stream = _client.GetStream();
					// Request headers are sent UTF-8 encoded.
					byte[] request = System.Text.Encoding.UTF8.GetBytes(RequestHeaders());
					IAsyncResult writer = _stream.BeginWrite(request, 0, request.Length, HandleRequest, _stream);
					StartTimer(writer);
				}
				catch (Exception ex)
				{
					Handler.Invoke(this, ex);
				}
			});
		}

		private void HandleRequest(IAsyncResult asyncResult)
		{
			_serverProxy.PostOnSyncContext((state) =>
			{
				EndTimer();
				if (!IsConnected)
					return; // disposed

				try
				{
					_stream.EndWrite(asyncResult);
					// The first read goes to HandleResponse, which looks for the end of the
					// headers.
					IAsyncResult reader = _stream.BeginRead(_buffer, 0, _buffer.Length, HandleResponse, _stream);
					StartTimer(reader);
				}
				catch (Exception ex)
				{
					Handler.Invoke(this, ex);
				}
			});
		}

		private void HandleResponse(IAsyncResult asyncResult)
		{
			_serverProxy.PostOnSyncContext((state) =>
			{
				EndTimer();
				if (!IsConnected)
					return; // disposed
				// performActions may end the connection, which disposes us
				try
				{
					// A connection closed before the headers finished gives zero bytes and is
					// reported as InvalidDataException.
					int bytesRead = ((System.IO.Stream)asyncResult.AsyncState).EndRead(asyncResult);
					if (bytesRead == 0)
						throw new System.IO.InvalidDataException();
					_incoming.Position = _incoming.Length;
					_incoming.Write(_buffer, 0, bytesRead);
					_incoming.Position = 0;
					// process response headers
					byte[] headersEnd = new byte[4] { 0x0d, 0x0a, 0x0d, 0x0a };
					int endIndex = 0;
					// The scan restarts from position 0 on each read, so headers split across
					// several reads are found once the last piece arrives.
					for (int nextByte = _incoming.ReadByte(); nextByte != -1; nextByte = _incoming.ReadByte())
					{
						if ((byte)nextByte == headersEnd[endIndex])
						{
							endIndex++;
							if (endIndex == headersEnd.Length)
							{
								// found headers end, split in two
								Int32 offset = Convert.ToInt32(_incoming.Position);
								byte[] headers = new byte[offset];
								_incoming.Position = 0;
								_incoming.Read(headers, 0, offset);
								// remainder goes into buffer
								Int32 copyCount = Convert.ToInt32(_incoming.Length) - offset;
								if (copyCount > 0)
									_incoming.Read(_buffer, 0, copyCount);
								// check headers to verify we are compatible and find length
								String headersString = Encoding.UTF8.GetString(headers);
								ParseResponseHeaders(headersString);
								// now parse rest of response out of _buffer
								_incoming.SetLength(0);
								// An empty Content-Length body is complete with the headers.
								if (copyCount > 0 || (!_chunked && _pendingChunkSize == 0))
								{
									// With Content-Length 0 nothing is written, and ParseStream
									// then sees length 0 ≥ 0 and completes at once.
									_incoming.Write(_buffer, 0, copyCount);
									PerformAction(ParseStream());
								}
								else
								{
									// Once headers are parsed, later reads go to HandleRead
									// instead of HandleResponse.
									IAsyncResult reader = _stream.BeginRead(_buffer, 0, _buffer.Length, HandleRead, _stream);
									StartTimer(reader);
								}
								break;
							}
						}
						else
							endIndex = 0;
					}
					if (endIndex != headersEnd.Length)
					{
						// Headers still incomplete: the bytes stay in _incoming and the next read
						// appends to them.
						IAsyncResult reader = _stream.BeginRead(_buffer, 0, _buffer.Length, HandleResponse, _stream);
						StartTimer(reader);
					}
				}
				catch (Exception ex)
				{
					Handler.Invoke(this, ex);
				}
			});
		}

		/// <summary>
		/// ContinueReadingIndefinitely starts a read without a timer, so a long silent connection
		/// is not timed out; EndConnectionWithNullResult only notifies Handler and leaves disposal
		/// to it.
		/// </summary>
		protected void PerformAction(DesiredFurtherAction action)
		{
			if (action == DesiredFurtherAction.ContinueReadingIndefinitely)
				_stream.BeginRead(_buffer, 0, _buffer.Length, HandleRead, _stream);
			else if (action == DesiredFurtherAction.ContinueReadingWithTimeout)
			{
				IAsyncResult reader = _stream.BeginRead(_buffer, 0, _buffer.Length, HandleRead, _stream);
				StartTimer(reader);
			}
			else if (action == DesiredFurtherAction.DataCompleteWithCurrentChunk)
			{
				_incoming.Position = 0;
				DataComplete(_incoming);
			}
			else if (action == DesiredFurtherAction.EndConnectionWithNullResult)
				Handler.Invoke(this, null);
		}

		protected void ParseResponseHeaders(String headersString)
		{
			// Empty entries are dropped, so the status line plus at least one header line are
			// required.
			String[] headersArray = headersString.Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (headersArray.Length < 2)
				throw new System.IO.InvalidDataException();
			if (!headersArray[0].Equals(ExpectedResponse()))
				throw new System.IO.InvalidDataException();
			_responseHeaders = new Dictionary<String, String>(headersArray.Length - 1);
			for (int i = 1; i < headersArray.Length; i++)
			{
				String[] item = headersArray[i].Split(new char[] { ':' }, 2);
				// Names are lowercased as keys, values lowercased and trimmed; a repeated header
				// keeps its last value, and a line without a colon throws when indexing item[1].
				_responseHeaders[item[0].ToLower()] = item[1].ToLower().Trim();
			}
			// Content-Length wins over Transfer-Encoding; without either header the lookup below
			// throws, and the caller reports it through Handler.
			if (_responseHeaders.ContainsKey("content-length"))
			{
				_chunked = false;
				_pendingChunkSize = Convert.ToInt32(_responseHeaders["content-length"]);
			}
			else if (_responseHeaders["transfer-encoding"].Equals("chunked"))
			{
				_chunked = true;
				_pendingChunkSize = 0;
			}
			else
				throw new System.IO.InvalidDataException();
		}

		/// <summary>
		/// Appends each read to the end of _incoming and re-parses; a zero-byte read means the
		/// server closed and is reported as completion with a null error.
		/// </summary>
		protected void HandleRead(IAsyncResult asyncResult)
		{
			_serverProxy.PostOnSyncContext((state) =>
			{
				EndTimer();
				if (!IsConnected)
					return; // disposed
				// performActions may end the connection, which disposes us
				var stream = (System.IO.Stream)asyncResult.AsyncState;
				int bytesRead = 0;
				try
				{
					bytesRead = stream.EndRead(asyncResult);
					if (bytesRead != 0)
					{
						_incoming.Position = _incoming.Length;
						_incoming.Write(_buffer, 0, bytesRead);
						PerformAction(ParseStream());
					}
					else
						Handler.Invoke(this, null);
				}
				catch (Exception ex)
				{
					Handler.Invoke(this, ex);
				}
			});
		}

		/// <summary>
		/// Waits until a whole chunk including its CRLF is buffered; e.g. pending 7 (5 data bytes +
		/// CRLF) with 10 bytes buffered moves 3 extra bytes aside, hands DataReceived the 5 data
		/// bytes at position 0, then re-parses the 3.
		/// </summary>
		protected DesiredFurtherAction ParseChunkedStream()
		{
			if (_pendingChunkSize == 0)
				return ParseChunkHeader(); // need chunk header
			else
			{
				if (_incoming.Length < _pendingChunkSize)
					return DesiredFurtherAction.ContinueReadingWithTimeout; // need more data
				// move any extra data into buffer
				long extra = (Convert.ToInt32(_incoming.Length) - _pendingChunkSize);
				if (extra > 0)
				{
					_incoming.Position = _pendingChunkSize;
					_incoming.Read(_buffer, 0, (Int32)extra);
				}
				_incoming.Position = 0;
				_incoming.SetLength(_pendingChunkSize - 2); // two pad bytes
				_pendingChunkSize = 0;
				DesiredFurtherAction action = DataReceived(_incoming);
				// The chunk stays in the stream when the subclass hands it on to DataComplete.
				if (action != DesiredFurtherAction.DataCompleteWithCurrentChunk)
					_incoming.SetLength(0);
				// When the subclass completes or ends the connection, bytes after this chunk are
				// dropped.
				if (extra == 0
				    || action == DesiredFurtherAction.DataCompleteWithCurrentChunk
				    || action == DesiredFurtherAction.EndConnectionWithNullResult)
					return action;
				_incoming.Write(_buffer, 0, (Int32)extra);
				return ParseStream();
			}
		}

		/// <summary>
		/// Only called with _pendingChunkSize at 0, so the hex digits accumulate from zero; the
		/// size line may hold at most eight characters before its CRLF, otherwise the check below
		/// throws.
		/// </summary>
		protected DesiredFurtherAction ParseChunkHeader()
		{
			_incoming.Position = 0;
			byte[] headersEnd = new byte[2] { 0x0d, 0x0a };
			int endIndex = 0;
			for (int nextByte = _incoming.ReadByte(); nextByte != -1; nextByte = _incoming.ReadByte())
			{
				if ((byte)nextByte == headersEnd[endIndex])
				{
					endIndex++;
					if (endIndex == headersEnd.Length)
					{
						// count is the length of the size line including its CRLF.
						long count = _incoming.Position;
						// chunkDataLength is in hex in US-ASCII
						_incoming.Position = 0;
						// count - 2 skips the CRLF. Hex digits of either case are accepted, so
						// "1a\r\n" and "1A\r\n" give 26, while chunk extensions throw.
						for (int i = 0; i < count - 2; i++)
						{
							int b = _incoming.ReadByte();
							if (b >= '0' && b <= '9')
							{
								_pendingChunkSize <<= 4;
								_pendingChunkSize += b - '0';
							}
							else if (b >= 'a' && b <= 'f')
							{
								_pendingChunkSize <<= 4;
								_pendingChunkSize += 10 + (b - 'a');
							}
							else if (b >= 'A' && b <= 'F')
							{
								_pendingChunkSize <<= 4;
								_pendingChunkSize += 10 + (b - 'A');
							}
							else
								throw new System.IO.InvalidDataException();
						}
						// consume the \r\n at the end of this line
						_incoming.ReadByte();
						_incoming.ReadByte();
						// end of body if length is 0
						if (_pendingChunkSize == 0)
						{
							// A zero-size chunk ends the body; anything after it, such as
							// trailers, is discarded.
							_incoming.SetLength(0);
							return DesiredFurtherAction.EndConnectionWithNullResult;
						}
						// length includes 2 pad bytes
						_pendingChunkSize += 2;
						long leftOverCount = Convert.ToInt32(_incoming.Length) - count;
						if (leftOverCount > 0)
						{
							// copy outside of stream
							_incoming.Read(_buffer, 0, (Int32)leftOverCount);
							// rewrite stream
							_incoming.SetLength(0);
							_incoming.Write(_buffer, 0, (Int32)leftOverCount);
							// follow on with chunk
							return ParseStream();
						}
						// chunk continues in future downloads
						else
							return DesiredFurtherAction.ContinueReadingWithTimeout;
					}
				}
				else
					endIndex = 0;
				if (_incoming.Position >= 10)
					throw new System.IO.InvalidDataException();
			}
			// No CRLF yet: keep the partial size line and read more.
			return DesiredFurtherAction.ContinueReadingWithTimeout;
		}

		protected DesiredFurtherAction ParseStream()
		{
			if (_chunked)
				return ParseChunkedStream();
			else
			{
				// Any bytes beyond Content-Length are cut off before DataComplete.
				if (_incoming.Length >= _pendingChunkSize)
				{
					_incoming.SetLength(_pendingChunkSize);
					return DesiredFurtherAction.DataCompleteWithCurrentChunk;
				}
				else
				{
					_incoming.Position = 0;
					// A partial body stays in _incoming, so each DataReceived call sees everything
					// received so far, not only the newest read.
					return DataReceived(_incoming);
				}
			}
		}

		protected virtual DesiredFurtherAction DataReceived(System.IO.Stream responseStream)
		{
			// By default partial data is just kept and another timed read is started.
			return DesiredFurtherAction.ContinueReadingWithTimeout;
		}

		protected virtual void DataComplete(System.IO.Stream currentChunk)
		{
			Handler.Invoke(this, null);
		}

		public bool IsConnected
		{
			// True from the moment StartRequest creates the client, before the connect completes,
			// until Dispose.
			get { return _client != null; }
		}
	}

}
