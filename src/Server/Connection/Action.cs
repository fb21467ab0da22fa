/*
 * Sends a GET for the path action/ plus the given verb as soon as it is constructed, reporting
 * through the base connection's handler.
 */
using System;
using System.Net.Sockets;

namespace ServeToMe.Server.Connection
{
	internal class Action : Connection
	{
		public Action(Proxy.ServerProxy serverProxy, String verb, CompletionHandler handler)
			: base(serverProxy, handler)
		{
			Verb = verb;
			StartRequest(serverProxy.UrlForConnectionWithPath(String.Format("action/{0}", verb)));
		}

		public string Verb { get; private set; }
	}

}
