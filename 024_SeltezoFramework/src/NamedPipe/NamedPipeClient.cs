using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Seltezo.Framework.NamedPipe
{
	/// <summary>
	/// Client side of the pipe link. One stream serves every send, and each write plus its ACK/NACK
	/// read happens under _lock.
	/// </summary>
	public class NamedPipeClient : IDisposable
	{
		private NamedPipeClientStream _namedPipeClient;
		private string _namedPipe;
		private string _serverName;
		private bool _disposed;
		private readonly object _lock = new object();

		public NamedPipeClient(string namedPipe, string serverName = ".")
		{
			if (string.IsNullOrWhiteSpace(namedPipe))
			{
				throw new ArgumentNullException("namedPipe must be not null or empty");
			}

			_namedPipe = namedPipe;
			_serverName = serverName;
		}

		/// <summary>
		/// Connect to the NamedPipe
		/// </summary>
		/// <param name="namedPipe">Named pipe to connect to</param>
		/// <param name="serverName">Server hosting the named pipe</param>
		/// <param name="timedOutInMs">Timeout for the operation</param>
		/// <exception cref="TimeoutException">Exception thrown when the connection to the named pipe failed</exception>
		public Task Connect(string namedPipe = "", string serverName = "", int timedOutInMs = 10000)
		{
			return Task.Run(() =>
			{
				// Blank arguments keep the stored pipe and server names, so a reconnect from
				// SendMessage reuses the pair given to the constructor or to the last Connect.
				_namedPipe = !string.IsNullOrWhiteSpace(namedPipe) ? namedPipe : _namedPipe;
				_serverName = !string.IsNullOrWhiteSpace(serverName) ? serverName : _serverName;

				_namedPipeClient = new NamedPipeClientStream(_serverName, _namedPipe, PipeDirection.InOut);
				Stopwatch stopwatch = Stopwatch.StartNew();
				while (!_namedPipeClient.IsConnected)
				{
					// Each attempt can block for up to timedOutInMs on its own, apart from the
					// stopwatch check below.
					_namedPipeClient.Connect(timedOutInMs);

					if (_namedPipeClient.IsConnected)
					{
						break;
					}

					// Sleep 1 seconds between retry connecting
					Thread.Sleep(1000);

					if (stopwatch.ElapsedMilliseconds > timedOutInMs)
					{
						throw new TimeoutException(
							$@"No connection to NamedPipe {_namedPipe} can be done. Please check other exception or contact administrator");
					}
				}


				Console.WriteLine(@"Connected to named pipe " + namedPipe);
			});
		}

		/// <summary>
		/// Send a message to the server
		/// Return whether the method succeed or not
		/// </summary>
		/// <param name="request"></param>
		/// <param name="waitFor"></param>
		public async Task<bool> SendMessage(RequestMessage request, bool waitFor = true)
		{
			if (!IsConnected())
			{
				await Connect(_namedPipe, _serverName);
			}

			// The request is serialized outside the lock, so the lock covers only the write and
			// the acknowledgement read.
			byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
			var result = Task.Run(() =>
			{
				// Lock call to Write as it can be raised from many different threads
				lock (_lock)
				{
					_namedPipeClient.Write(buffer, 0, buffer.Length);
					// The ACK/NACK is read while still holding the lock, so another thread's write
					// cannot slip in and take this reply.
					if (waitFor)
					{
						var awaitedResult = WaitForEnd();
						try
						{
							awaitedResult.Wait();

							if (awaitedResult.IsCompleted)
							{
								return awaitedResult.Result;
							}
						}
						catch
						{
							// Any failure while waiting for the acknowledgement is reported as
							// false, not thrown.
							return false;
						}

						return false;
					}
				}

				return true;
			});
			try
			{
				result.Wait();
				return result.Result;
			}
			catch
			{
				if (result.IsFaulted)
				{
					if (result.Exception != null)
					{
						// This rethrows the AggregateException that wraps the original error, not
						// the inner exception.
						throw result.Exception;
					}

					throw new ApplicationException(
						"Unknown exception during sending message. Please contact your administrator");
				}
			}

			return false;
		}

		/// <summary>
		/// Reads one byte at a time and decodes the whole buffer after each byte, stopping when
		/// the text is exactly "ACK" or "NACK", or when ReadByte returns -1 (end of stream).
		/// </summary>
		private Task<bool> WaitForEnd()
		{
			return Task.Run(() =>
			{
				List<byte> buff = new List<byte>();
				string message = string.Empty;

				do
				{
					int read = _namedPipeClient.ReadByte();
					if (read >= 0)
					{
						buff.Add((byte)read);
						message = Encoding.UTF8.GetString(buff.ToArray());
					}
					else
					{
						break;
					}
				}
				while (message != "ACK" && message != "NACK");

				return message == "ACK";
			});
		}

		/// <summary>
		/// Encapsulate and send a message to the server.
		/// Return whether the method succeed or not
		/// </summary>
		/// <param name="method"></param>
		/// <param name="payload"></param>
		/// <param name="waitFor">Whether method should wait for an ACK/NACK from the server</param>
		public async Task<bool> SendMessage<T>(string method, T payload, bool waitFor = true)
		{
			// The payload is serialized on its own, so Payload carries JSON text nested as a
			// string inside the request JSON.
			RequestMessage request = new RequestMessage
			{
				Method = method,
				Payload = JsonConvert.SerializeObject(payload)
			};

			return await SendMessage(request, waitFor);
		}

		/// <summary>
		/// Make a remote procedure call
		/// </summary>
		/// <param name="method">Function name to call on the remote</param>
		/// <param name="payload">Payload to use for the function</param>
		/// <param name="timeoutInMs">Timeout before considering failure</param>
		/// <typeparam name="T">Type of the function argument</typeparam>
		/// <typeparam name="R">Type of the function return value</typeparam>
		/// <returns>Result of the function</returns>
		/// <exception cref="TimeoutException"></exception>
		public async Task<R> MakeRemoteProcedureCall<T, R>(string method, T payload, int timeoutInMs = 360000)
		{
			// Only the wait below watches this token. The task that sends and reads is never given
			// it.
			CancellationTokenSource cts = new CancellationTokenSource(timeoutInMs);
			var task = Task.Run(() =>
			{
				string encodedPayload = JsonConvert.SerializeObject(payload);

				if (!IsConnected())
				{
					Connect(_namedPipe, _serverName).Wait();
				}

				byte[] buffer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new RequestMessage
				{
					Method = method,
					Payload = encodedPayload,
					NeedsResponse = true
				}));

				// The write, its ACK and the response are all read under _lock, so no other send
				// can take bytes meant for this call.
				lock (_lock)
				{
				_namedPipeClient.Write(buffer, 0, buffer.Length);

				// This waits for the ACK first. The server writes ACK before the response, so the
				// read below starts at the response.
				WaitForEnd().Wait();

				Task<R> value = Task.Run(() =>
				{
					List<byte> buff = new List<byte>();
					string message = string.Empty;

					do
					{
						int read = _namedPipeClient.ReadByte();
						if (read < 0)
						{
							break;
						}
						buff.Add((byte)read);
						message = Encoding.UTF8.GetString(buff.ToArray());
					}
					while (!message.EndsWith("#ENDRESPONSE#"));

					// Cleaning message end (not needed anymore)
					message = message.Replace("#ENDRESPONSE#", string.Empty);

					// Get response message
					ResponseMessage response =
						JsonConvert.DeserializeObject<ResponseMessage>(message);

					// Success needs a blank ErrorMessage and a non-blank Payload. The Payload is
					// itself JSON for R.
					if (response != null && string.IsNullOrWhiteSpace(response.ErrorMessage) && !string.IsNullOrWhiteSpace(response.Payload))
					{
						return JsonConvert.DeserializeObject<R>(response.Payload);
					}
					else if (response != null && string.IsNullOrWhiteSpace(response.ErrorMessage) && string.IsNullOrWhiteSpace(response.Payload))
					{
						throw new ApplicationException(
							$"Expected result of type {typeof(R).Name} but got nothing");
					}
					else if (response != null && !string.IsNullOrWhiteSpace(response.ErrorMessage))
					{
						throw new ApplicationException(response.ErrorMessage);
					}

					throw new ApplicationException("No response returned by the call");
				});

				value.Wait();
				return value.Result;
				}
			});

			try
			{
				task.Wait(cts.Token);
				return task.Result;
			}
			catch (Exception)
			{
				if (task.IsFaulted)
				{
					if (task.Exception != null)
					{
						throw task.Exception;
					}
				}

				if (task.IsCanceled)
				{
					// Integer division, so 360000 ms gives "360 s" and 1500 ms gives "1 s".
					throw new TimeoutException($"Request exceed {timeoutInMs / 1000} s");
				}

				throw;
			}
		}

		/// <summary>
		/// Check whether the client is connected
		/// </summary>
		/// <returns>true if the client is connected</returns>
		public bool IsConnected()
		{
			// False before the first Connect, while the stream is still null.
			return _namedPipeClient != null && _namedPipeClient.IsConnected;
		}

		/// <summary>
		/// Disconnect and [optional] stop server
		/// </summary>
		/// <param name="stopServer"></param>
		public async Task Disconnect(bool stopServer = false)
		{
			// The server acknowledges EXIT and then stops itself.
			if (stopServer)
			{
				await SendMessage(new RequestMessage()
				{
					Method = "EXIT",
				});
			}

			// Needs a prior Connect, because _namedPipeClient is null until then.
			_namedPipeClient.Flush();
			_namedPipeClient.Close();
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
				// Dispose only releases the stream. It does not send EXIT.
				_namedPipeClient?.Dispose();
			}

			_disposed = true;
		}
	}
}
