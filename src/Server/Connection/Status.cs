using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

using PlistCS;
using ServeToMe.Utility;

namespace ServeToMe.Server.Connection
{
	/// <summary>
	/// Reads a streamed status reply in which each update is a plist ending in "&lt;/plist&gt;\n".
	/// Every complete one goes to StatusHandler.
	/// </summary>
	public class Status : Connection
	{

		public delegate void ConnectionStatusHandler(Status connection, Dictionary<string, object> status);

		public ConnectionStatusHandler StatusHandler { get; set; }

		private System.IO.MemoryStream _plist;

		public Status(Proxy.ServerProxy serverProxy, ConnectionStatusHandler statusHandler, CompletionHandler errorHandler)
			: base(serverProxy, errorHandler)
		{
			StatusHandler = statusHandler;
			_plist = new System.IO.MemoryStream();
			StartRequest(serverProxy.UrlForConnectionWithPath("status"));
		}

		protected override string RequestHeaders()
		{
			return String.Format("DATA {0} CUSTOM-1.1\r\nUser-Agent: {1}\r\n\r\n", _requestPath,
				Proxy.ServerProxy.RunningFromNotificationIcon() ? "ServeToMeNotificationIcon" : "ServeToMeApp");
		}

		protected override string ExpectedResponse()
		{
			return "CUSTOM-1.1 200 OK";
		}

		protected override DesiredFurtherAction DataReceived(System.IO.Stream responseStream)
		{
			// optimized for short single lines
			// plist has been optimized to not include any newlines (to save bandwidth)
			_plist.Seek(0, System.IO.SeekOrigin.End);
			// The capacity only grows here, because the new value is at least the current length.
			_plist.Capacity = Convert.ToInt32(_plist.Length + responseStream.Length);
			for (int i = Convert.ToInt32(responseStream.Length); i > 0; i--)
				_plist.WriteByte(Convert.ToByte(responseStream.ReadByte()));
			String pattern = "</plist>\n";
			byte[] patternBytes = Encoding.ASCII.GetBytes(pattern);
			// The search restarts at offset 0 on every read.
			long found = BoyerMooreHorspool.Search(_plist, patternBytes, 0);
			if (found != -1)
			{
				Dictionary<string, object> results = null;
				try
				{
					// ok the plist is complete, let's parse it!
					byte[] plistData = new byte[found + patternBytes.Length];
					_plist.Seek(0, System.IO.SeekOrigin.Begin);
					_plist.Read(plistData, 0, plistData.Length);
					// move back other data, so a plist that does not parse is dropped too
					if ((_plist.Length - (found + patternBytes.Length)) > 0)
					{
						byte[] moveData = new byte[_plist.Length - (found + patternBytes.Length)];
						_plist.Seek(found + patternBytes.Length, System.IO.SeekOrigin.Begin);
						_plist.Read(moveData, 0, moveData.Length);
						_plist.SetLength(0);
						_plist.Write(moveData, 0, moveData.Length);
					}
					else
						_plist.SetLength(0);
					results = (Dictionary<string, object>)Plist.readPlist(plistData);
					StatusHandler(this, results);
					// A chunk can hold more than one plist; each complete one goes on.
					if (BoyerMooreHorspool.Search(_plist, patternBytes, 0) != -1)
						return DataReceived(new System.IO.MemoryStream());
					// The next update may take any amount of time, so no timeout is set.
					return DesiredFurtherAction.ContinueReadingIndefinitely;
				}
				catch (Exception)
				{
					// bail if the plist is unreasonably large
					if (_plist.Length > 64 << 20)
						return DesiredFurtherAction.EndConnectionWithNullResult;
					// After a plist that does not parse, the updates behind it are still read.
					if (results == null)
						return DataReceived(new System.IO.MemoryStream());
				}
			}
			return DesiredFurtherAction.ContinueReadingWithTimeout;
		}
	}

}
