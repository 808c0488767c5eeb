/*
 * Hosts a one-instance named pipe server that reads JSON requests from a client, raises each one
 * to subscribed listeners, and replies "ACK" or "NACK", followed, when the request asks, by a JSON
 * response ending in "#ENDRESPONSE#". StartAsync or Start first creates the pipe stream in
 * InitServer, then ListenRequests begins waiting for a client and loops reading bytes until
 * IsRequestComplete reports a whole request. Stop detaches listeners, cancels both token sources
 * and disposes the pipe; a later InitServer on a stopped server replaces the tokens so listening
 * can resume. The scan state in _depth, _inString and _escaped is shared between the read loop and
 * IsRequestComplete, so requests must be read one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Seltezo.Framework.NamedPipe
{
	public class NamedPipeServer : IDisposable
	{
		private readonly string _pipeName;
		private NamedPipeServerStream _pipeServer;
		/// <summary>
		/// Holds each listener once so Stop can detach them from MessageReceived.
		/// </summary>
		private readonly HashSet<IRequestListener> _subscribers;
		private CancellationTokenSource _connexionTokenSource;
		private bool _disposed;
		private bool _stopped;
		private CancellationTokenSource _stopCancellationTokenSource;
		private readonly object _stopLockObject = new object();

		public NamedPipeServer(string pipeName)
		{
			// A blank name becomes a new GUID string, so Name is the way to learn which pipe a
			// client should open.
			_pipeName = string.IsNullOrWhiteSpace(pipeName) ? Guid.NewGuid().ToString() : pipeName;
			_subscribers = new HashSet<IRequestListener>();
			_connexionTokenSource = new CancellationTokenSource();
			_stopCancellationTokenSource = new CancellationTokenSource();
		}

		private event EventHandler<RequestReceivedEventArg> MessageReceived;

		/// <summary>
		/// Start server listening (as a task)
		/// </summary>
		public void StartAsync()
		{
			InitServer();
			Task.Run(ListenRequests);
		}

		private void InitServer()
		{
			// If server is running, stop it
			if (IsConnected)
			{
				Stop();
			}

			// A stopped server gets fresh tokens so that it can listen again.
			lock (_stopLockObject)
			{
				if (_stopped)
				{
					_connexionTokenSource = new CancellationTokenSource();
					_stopCancellationTokenSource = new CancellationTokenSource();
					_stopped = false;
				}
			}

			// With a limit of one instance, no second server stream with this name can be created
			// while this one exists.
			_pipeServer = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1,
				TransmissionMode, PipeOptions.Asynchronous);
		}

		/// <summary>
		/// Message mode exists on Windows only; elsewhere a request ends where its JSON object closes.
		/// </summary>
		private static readonly PipeTransmissionMode TransmissionMode =
			Environment.OSVersion.Platform == PlatformID.Win32NT ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;

		// Where the scan of the request being read stands; the loop adds one byte between calls.
		private int _depth;
		private bool _inString, _escaped;

		private bool IsRequestComplete(List<byte> buff)
		{
			if (TransmissionMode == PipeTransmissionMode.Message)
			{
				return _pipeServer.IsMessageComplete;
			}

			// The first byte of each request resets the scan. For {"a":"}"} the first brace gives
			// depth 1, the quotes toggle _inString so the inner brace is ignored, and the last
			// brace brings depth back to 0, which completes the request.
			if (buff.Count == 1)
			{
				_depth = 0;
				_inString = _escaped = false;
			}
			byte b = buff[buff.Count - 1];
			if (_escaped) _escaped = false;
			else if (_inString && b == '\\') _escaped = true;
			else if (b == '"') _inString = !_inString;
			else if (!_inString && b == '{') _depth++;
			else if (!_inString && b == '}') _depth--;
			// A first byte other than '{' leaves depth at 0, so a one-byte request is reported
			// complete and then skipped by the Count > 1 check.
			return _depth == 0;
		}

		/// <summary>
		/// Start the server
		/// </summary>
		public async Task Start()
		{
			await Task.Run(() =>
			{
				InitServer();
				ListenRequests();
			});
		}

		private void ListenRequests()
		{
			// Connect only starts a background WaitForConnection; the loop below keeps checking
			// IsConnected and reads nothing until a client arrives.
			Connect();
			try
			{
			// The read loop runs on its own task, and this thread blocks on it until the loop ends
			// or Stop cancels _stopCancellationTokenSource, which makes the wait throw.
			Task.Run(() =>
			{
				while (!_stopped)
				{
					if (_disposed || _pipeServer == null)
					{
						break;
					}

					int read = -1;
					if (!_disposed && _pipeServer != null && _pipeServer.IsConnected)
					{
						read = _pipeServer.ReadByte();
						if (read >= 0)
						{
							List<byte> buff = new List<byte> { (byte)read };

							while (!IsRequestComplete(buff))
							{
								// Reading byte by byte; when the client goes mid-request, the partial
								// request is dropped and the pipe waits for the next one.
								int next = _pipeServer.ReadByte();
								if (next < 0)
								{
									buff.Clear();
									// Disconnect frees the single pipe instance so Connect can
									// wait for the next client.
									_pipeServer.Disconnect();
									Connect();
									break;
								}
								buff.Add((byte)next);
							}

							// If there are actual messages (count > 1)
							if (buff.Count > 1)
							{
								byte[] buffer = buff.ToArray();

								// Retrieving json message received
								RequestMessage request =
									JsonConvert.DeserializeObject<RequestMessage>(Encoding.UTF8.GetString(buffer));

								if (request != null)
								{
									if (request.Method == "EXIT")
									{
										// EXIT is acknowledged before Stop disposes the pipe, so a
										// client waiting for ACK still gets it.
										AckRequest();
										Stop();
										break;
									}

									// Listeners run on this thread before ACK is written; an
									// exception from any of them turns the reply into NACK,
									// followed by the error text when a response is needed.
									try
									{
										// Notifying other places in project
										OnMessageReceived(request);

										// Acking request and send back response if needed
										AckRequest();

										if (request.NeedsResponse)
										{
											// The payload is read after listeners ran, so a
											// listener that answers must set ResponsePayload on
											// the RequestMessage it received in the event args.
											ResponseMessage response = new ResponseMessage()
											{
												Payload = request.ResponsePayload
											};
											SendResponse(response);
										}
									}
									catch (Exception e)
									{
										NackRequest();
										if (request.NeedsResponse)
										{
											// Send back error
											ResponseMessage response = new ResponseMessage()
											{
												ErrorMessage = e.ToString()
											};
											SendResponse(response);
										}
									}
								}
							}
						}
						else
						{
							// The client has gone; free the pipe and wait for the next one.
							_pipeServer.Disconnect();
							Connect();
						}
					}
				}
			}).Wait(_stopCancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				// Stop ends the wait; this is the normal end of listening.
			}
		}

		private void Connect()
		{
			// WaitForConnection blocks a pool thread; the token only prevents the task from
			// starting if it is cancelled first.
			Task.Run(() =>
			{
				_pipeServer.WaitForConnection();
			}, _connexionTokenSource.Token);
		}

		private void SendResponse(ResponseMessage responseMessage)
		{
			if (!_disposed && _pipeServer != null)
			{
				// The client reads byte by byte until the decoded text ends with this marker, then
				// strips it and parses the JSON.
				byte[] buffer = Encoding.UTF8.GetBytes(
					JsonConvert.SerializeObject(responseMessage) + "#ENDRESPONSE#");
				_pipeServer.Write(buffer, 0, buffer.Length);
			}
		}

		private void NackRequest()
		{
			if (!_disposed && _pipeServer != null)
			{
				// The client compares the whole decoded text with "NACK", so no terminator is
				// added.
				byte[] buffer = Encoding.UTF8.GetBytes("NACK");
				_pipeServer.Write(buffer, 0, buffer.Length);
			}
		}

		private void AckRequest()
		{
			if (!_disposed && _pipeServer != null)
			{
				// Likewise matched as the exact text "ACK".
				byte[] buffer = Encoding.UTF8.GetBytes("ACK");
				_pipeServer.Write(buffer, 0, buffer.Length);
			}
		}

		private void OnMessageReceived(RequestMessage message)
		{
			if (!_disposed)
			{
				MessageReceived?.Invoke(this, new RequestReceivedEventArg(message));
			}
		}

		public void SubscribeToRequests(IRequestListener requestListener)
		{
			MessageReceived += requestListener.OnRequestReceived;
			_subscribers.Add(requestListener);
		}

		public void UnSubscribeToRequests(IRequestListener requestListener)
		{
			// Removes only the handler; the listener stays in _subscribers until Stop clears it.
			MessageReceived -= requestListener.OnRequestReceived;
		}

		public void Stop()
		{
			// Checked outside and again inside the lock so that concurrent calls cancel the tokens
			// and dispose the pipe only once.
			if (!_stopped)
			{
				lock (_stopLockObject)
				{
					if (!_stopped)
					{
						foreach (var subscriber in _subscribers)
						{
							UnSubscribeToRequests(subscriber);
						}

						_subscribers.Clear();
						_connexionTokenSource.Cancel();
						_stopCancellationTokenSource.Cancel();
						_pipeServer?.Dispose();
						_stopped = true;
					}
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				Stop();
				_pipeServer?.Dispose();
				// Clearing the field makes the read loop and the reply methods skip the pipe from
				// now on.
				_pipeServer = null;
			}

			_disposed = true;
		}

		/// <summary>
		/// True only while a client is attached to a live, undisposed stream.
		/// </summary>
		public bool IsConnected => !_disposed && _pipeServer != null && _pipeServer.IsConnected;
		public string Name => _pipeName;
	}

	public class RequestReceivedEventArg : EventArgs
	{
		public RequestReceivedEventArg(RequestMessage message)
		{
			Message = message;
		}

		public RequestMessage Message { get; set; }
	}
}
