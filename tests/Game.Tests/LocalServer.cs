/*
 * Serves fixed text over HTTP on a free loopback port and records each requested path, so a test
 * can point the host's web requests at it and check afterwards what was fetched.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Game.Tests {
	/// <summary>
	/// A web server on this machine for the host's WWW (WWW_ORIGIN): answers the given paths and
	/// keeps the paths it was asked for.
	/// </summary>
	public sealed class LocalServer : System.IDisposable {
		public readonly string origin;
		public readonly ConcurrentQueue<string> requests = new ConcurrentQueue<string>();
		readonly HttpListener listener = new HttpListener();

		public LocalServer(Dictionary<string, string> answers) {
			// Binding a TCP listener to port 0 lets the system pick a free port, which is read and
			// then released so HttpListener can take it.
			var socket = new TcpListener(IPAddress.Loopback, 0);
			socket.Start();
			int port = ((IPEndPoint)socket.LocalEndpoint).Port;
			socket.Stop();
			origin = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(origin + "/");
			listener.Start();
			Task.Run(async () => {
				while (listener.IsListening) {
					var context = await listener.GetContextAsync();
					var path = context.Request.Url.AbsolutePath;
					requests.Enqueue(path);
					// Requests are answered one at a time; a path missing from answers gets 404
					// with the body "not found".
					context.Response.StatusCode = answers.ContainsKey(path) ? 200 : 404;
					var body = Encoding.UTF8.GetBytes(answers.GetValueOrDefault(path, "not found"));
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
		}

		public void Dispose() {
			listener.Close();
		}
	}
}
