using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelviTec;

namespace LocalWebServer
{
	public class WebServer
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly WebServer.RequestHandler m_handler;
		private bool m_isRunning;
		List<RequestLog> m_requestLogList;
		private Dictionary<String, List<QueuedRequest>> m_requestQueuer;

		private HashSet<String> m_processingConnectionIdSet;

		public delegate void RequestHandler(HttpListenerContext context);

		private WebServer(string[] prefixes, RequestHandler handler)
		{
			if (!HttpListener.IsSupported)
				throw new NotSupportedException("HttpListener is not supported");

			if (prefixes == null || prefixes.Length == 0)
				throw new ArgumentException("prefixes");

			if (handler == null)
				throw new ArgumentException("handler");

			// Attach the prefixes.
			foreach (string s in prefixes)
				_listener.Prefixes.Add(s);

			// Instantiate delegate and initialize status
			m_handler = handler;
			m_isRunning = false;
			m_requestQueuer = new Dictionary<string, List<QueuedRequest>>();
			m_processingConnectionIdSet = new HashSet<string>();
		}

		public WebServer(RequestHandler handler, params string[] prefixes) : this(prefixes, handler) { }

		/// <summary>
		/// Runs the webserver
		/// </summary>
		public void Run()
		{
			// Run is idempotent: a second call while running returns without starting another
			// accept loop.
			lock (this)
			{
				if (!m_isRunning)
				{
					// Set flag
					m_isRunning = true;

					// Instantiate log list
					if (MelviTec.AppConfig.OutputLogToConsole)
						m_requestLogList = new List<RequestLog>();

					// Start listening
					_listener.Start();
				}
				else
				{
					// Already running
					return;
				}
			}

			Console.WriteLine("Webserver running...");
			// Setup a new task to handle requests
			Task.Factory.StartNew(async () =>
			{
				// Get request until user terminates
				Task<HttpListenerContext> _contextAwaiter = null;
				while (_listener.IsListening)
				{
					// Stopping the listener faults the pending GetContextAsync; that lands here
					// and IsListening then ends the loop.
					try
					{
						// Wait for request to be made				
						_contextAwaiter = _listener.GetContextAsync();
						HttpListenerContext _context = await _contextAwaiter.ConfigureAwait(false);

						// Notify delegate
						if (_listener.IsListening)
						{
							// Handle the request
							try
							{
								QueuedRequest tmpReq = new QueuedRequest(_context);
								// Not awaited: the loop goes straight back to accepting while the
								// request runs on its own task.
								this.HandleRequestAsync(tmpReq);
							}
							catch (Exception ex)
							{
								AppLogger.Warn("Error when trying to handle the current request, exception: " + ex.ToString());
							}
						}
						else
						{
							//Cancel request
							AppLogger.Debug("The listener is no longer active, cancelling GetContext");
						}
					}
					catch (Exception ex)
					{
						// Test to see if context awaiter is faulting - this is expected when we terminate
						if (_contextAwaiter != null && _contextAwaiter.IsFaulted)
						{
							// Ignore and break
							AppLogger.Debug("The context awaiter has faulted");
						}
						else
						{
							// Otherwise write an error message
							AppLogger.Debug("Error in listening for request, exception: " + ex.ToString());
						}
					}
				}
			}, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// In charges of queueing requests and/or calling request process
		/// </summary>
		/// <param name="aRequest">A http request that contains the request context and the request header value</param>
		private void HandleRequestAsync(QueuedRequest aRequest)
		{
			// A request runs at once only when its connection has no queue entry and nothing in
			// progress; otherwise it is appended, so requests on one connection keep arrival
			// order.
			lock (this)
			{
				// Process request now 
				if (!m_requestQueuer.ContainsKey(aRequest.ConnectionId) && !m_processingConnectionIdSet.Contains(aRequest.ConnectionId))
				{
					this.ProcessRequestAsync(aRequest);
				}
				else
				// Queue the request
				{
					List<QueuedRequest> requestList;
					if (!m_requestQueuer.ContainsKey(aRequest.ConnectionId))
					{
						requestList = new List<QueuedRequest>();
						m_requestQueuer.Add(aRequest.ConnectionId, requestList);
					}
					else
					{
						requestList = m_requestQueuer[aRequest.ConnectionId];
					}

					requestList.Add(aRequest);
				}
			}
		}

		/// <summary>
		/// Actually process the request
		/// </summary>
		/// <param name="aRequest"></param>
		private void ProcessRequestAsync(QueuedRequest aRequest)
		{
			HttpListenerContext _ctx = aRequest.Context;
			String _connectionId = aRequest.ConnectionId;

			// Set the processing state
			lock (this)
			{
				// Marking the connection busy before the task starts makes any request arriving
				// meanwhile queue instead of running in parallel.
				this.m_processingConnectionIdSet.Add(_connectionId);

				if (m_requestQueuer.ContainsKey(_connectionId))
				{
					// The request leaves its queue as it starts, so the next First() picks the
					// following request and none runs twice.
					m_requestQueuer[_connectionId].Remove(aRequest);
				}
			}

			Task.Run(() =>
			{
				try
				{
					RequestLog _log = null;
					// The list exists only if this flag was set when Run began.
					if (MelviTec.AppConfig.OutputLogToConsole)
					{
						// Add log
						_log = new RequestLog(_ctx.Request.Url.ToString(), _connectionId);

						// The log list is shared by all request tasks, so adds and Stop's
						// enumeration go through the same lock.
						lock (this)
							m_requestLogList.Add(_log);
					}
					try
					{

						// Ask delegate to handle the response
						if (_ctx.Request.KeepAlive)
							_ctx.Response.KeepAlive = true;

						m_handler(_ctx);
					}
					catch (Exception ex)
					{
						Console.WriteLine("Error in processing request, exception: " + ex);
					}
					finally
					{
						// Close the response
						_ctx.Response.Close();
					}

					if (_log != null)
						_log.RequestEnd = DateTime.Now;
				}
				catch (Exception ex)
				{
					AppLogger.Warn("Error in processing request, exception: " + ex);
				}
				finally
				{
					// This runs whether or not the handler threw, so a connection is always freed
					// and its next queued request started. The nested ProcessRequestAsync call
					// re-enters this lock, which Monitor allows on the same thread.
					lock (this)
					{
						//Remove active status
						this.m_processingConnectionIdSet.Remove(_connectionId);

						//Process queued connections
						if (m_requestQueuer.ContainsKey(_connectionId))
						{
							var _queuedRequestList = m_requestQueuer[_connectionId];
							if (_queuedRequestList.Count > 0)
							{
								this.ProcessRequestAsync(_queuedRequestList.First());
							}
							else
							{
								// An empty queue removes the key, so the next request on this
								// connection runs immediately instead of being queued.
								m_requestQueuer.Remove(_connectionId);
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Stops webserver from running
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				// Set flag
				m_isRunning = false;

				// Stop listening
				_listener.Stop();

				// Requests still running at stop time have no end time and print as never
				// completed.
				if (MelviTec.AppConfig.OutputLogToConsole)
				{
					// Output logs to console
					foreach (RequestLog tmpRequest in m_requestLogList)
					{
						if (tmpRequest.RequestEnd.HasValue)
						{
							Console.WriteLine("Request to [{0}] [Connection {1}] started at [{2}] and completed at [{3}]", tmpRequest.RequestUrl, tmpRequest.ConnectionId,
								tmpRequest.RequestStart.ToString("M/d/yyyy HH:mm:ss.fff"), tmpRequest.RequestEnd.Value.ToString("M/d/yyyy HH:mm:ss.fff"));
						}
						else
						{
							Console.WriteLine("Request to [{0}] [Connection {1}] started at [{2}] and never completed", tmpRequest.RequestUrl, tmpRequest.ConnectionId,
								tmpRequest.RequestStart.ToString("M/d/yyyy HH:mm:ss.fff"));
						}

					}
				}
			}
		}

		/// <summary>
		/// Disposes of webserver resources
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				// Close does nothing unless running; Stop is called inside this lock, which it
				// re-enters.
				if (m_isRunning)
				{
					// Stop service
					Stop();

					// Close the connection
					_listener.Close();
				}
			}
		}

		/// <summary>
		/// Pairs a context with the connection id used as the queue key.
		/// </summary>
		private class QueuedRequest
		{
			public HttpListenerContext Context { get; private set; }
			public String ConnectionId { get; private set; }

			public QueuedRequest(HttpListenerContext aContext)
			{
				this.Context = aContext;
				this.ConnectionId = String.Format("{0}:{1}:{2}-{3}:{4}:{5}",
					aContext.Request.LocalEndPoint.Address, aContext.Request.LocalEndPoint.AddressFamily, aContext.Request.LocalEndPoint.Port,
					aContext.Request.RemoteEndPoint.Address, aContext.Request.RemoteEndPoint.AddressFamily, aContext.Request.RemoteEndPoint.Port);
			}
		}

		/// <summary>
		/// Collects request logs
		/// </summary>
		private class RequestLog
		{
			public String RequestUrl { get; set; }
			public String ConnectionId { get; set; }
			public DateTime RequestStart { get; set; }

			public Nullable<DateTime> RequestEnd { get; set; }

			public RequestLog(String aRequestUrl, String aConnectionId)
			{
				this.RequestUrl = aRequestUrl;
				this.ConnectionId = aConnectionId;
				this.RequestStart = DateTime.Now;
				this.RequestEnd = null;
			}
		}
	}
}
