/*
 * Requests the mediastatus path and, once the whole body has arrived, parses it as a property list
 * into Result, passing any parse or cast failure to Handler as the error.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using PlistCS;

namespace ServeToMe.Server.Connection
{
	internal class MediaStatus : Connection
	{
		public MediaStatus(Proxy.ServerProxy serverProxy, CompletionHandler handler)
			: base(serverProxy, handler)
		{
			StartRequest(_serverProxy.UrlForConnectionWithPath("mediastatus"));
		}

		public Dictionary<string, object> Result { get; private set; }

		protected override void DataComplete(System.IO.Stream currentChunk)
		{
			Exception error = null;
			try
			{
				currentChunk.Seek(0, System.IO.SeekOrigin.Begin);
				Result = (Dictionary<string, object>)Plist.readPlist(currentChunk, plistType.Auto);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			// Handler runs exactly once here, with a null error only when Result was set.
			Handler(this, error);
		}
	}

}
