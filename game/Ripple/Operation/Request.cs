/*
 * Run, which Queue calls on a worker thread, sends the request through one shared HttpClient. It
 * streams the answer body into a new file under the temp folder in 80 KB chunks and reports
 * progress as bytes received over Content-Length. Each Request bounds its whole run, headers and
 * body, with its own Timeout through a cancellation token. On any failure the partial file is
 * removed and responseFile stays null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Ripple.Operation
{
	/// <summary>
	/// An HTTP request whose answer body is written to a temporary file (responseFile). error is
	/// null on success, else it says what failed: an HTTP status of 400 or more, the timeout, or
	/// the connection.
	/// </summary>
	public class Request : Entry
	{
		public class Data
		{
			public byte[] data;

			public string fileName;

			public string mimeType;

			public Data(byte[] data, string fileName, string mimeType)
			{
				this.data = data;
				this.fileName = fileName;
				this.mimeType = mimeType;
			}
		}

		/// <summary>
		/// One client serves all requests; its own timeout is off so each Request's Timeout applies
		/// instead.
		/// </summary>
		private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		private readonly string url;

		private readonly Hashtable form;

		private readonly bool multipart;

		private readonly string method;

		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

		public string error { get; private set; }

		public string responseFile { get; private set; }

		public Request(string url, Hashtable form) : this(url, form, false, form == null ? "GET" : "POST")
		{
		}

		public Request(string url, Hashtable form, bool multipart, string method)
		{
			this.url = url;
			this.form = form;
			this.multipart = multipart;
			// An empty method picks the default and others are upper-cased, so "put" becomes
			// "PUT".
			this.method = string.IsNullOrEmpty(method) ? (form == null ? "GET" : "POST") : method.ToUpperInvariant();
		}

		internal override async Task Run()
		{
			string file = null;
			// The countdown starts here and covers sending, headers and the whole body.
			using (CancellationTokenSource timeout = new CancellationTokenSource(Timeout))
			{
				try
				{
					using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method), url))
					{
						message.Content = MakeContent();
						// A kept-alive connection that the server is closing can be handed to the
						// next request, which then fails; one connection per request avoids that.
						message.Headers.ConnectionClose = true;
						// Returns once headers arrive, so the body is streamed to disk instead of
						// held in memory.
						using (HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
						{
							if ((int)response.StatusCode >= 400)
							{
								// For example "404 Not Found"; no file is created.
								error = (int)response.StatusCode + " " + response.ReasonPhrase;
								return;
							}
							string folder = Path.Combine(Path.GetTempPath(), "ripple");
							Directory.CreateDirectory(folder);
							file = Path.Combine(folder, Guid.NewGuid().ToString("N"));
							long? length = response.Content.Headers.ContentLength;
							using (Stream body = await response.Content.ReadAsStreamAsync(timeout.Token))
							using (FileStream output = File.Create(file))
							{
								byte[] buffer = new byte[81920];
								long total = 0;
								int read;
								while ((read = await body.ReadAsync(buffer, 0, buffer.Length, timeout.Token)) > 0)
								{
									await output.WriteAsync(buffer, 0, read, timeout.Token);
									total += read;
									// With no Content-Length, or a zero one, no progress is
									// reported until the final 1. With 163840 bytes expected,
									// 81920 read gives 0.5, and the cap holds if more arrive.
									if (length > 0)
									{
										ReportProgress(Math.Min(1f, (float)total / length.Value));
									}
								}
							}
							// Set only after the whole body is written.
							responseFile = file;
							ReportProgress(1f);
						}
					}
				}
				catch (OperationCanceledException) when (timeout.IsCancellationRequested)
				{
					error = "Request timeout";
				}
				catch (Exception e)
				{
					// The inner message is appended only when the outer one does not already
					// contain it.
					error = e.InnerException == null || e.Message.Contains(e.InnerException.Message) ? e.Message : e.Message + " " + e.InnerException.Message;
				}
				if (error != null && file != null)
				{
					File.Delete(file);
				}
			}
		}

		private HttpContent MakeContent()
		{
			if (form == null)
			{
				return null;
			}
			bool hasData = false;
			foreach (object value in form.Values)
			{
				// Any Data value forces a multipart body.
				hasData |= value is Data;
			}
			if (!multipart && !hasData)
			{
				List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
				foreach (DictionaryEntry field in form)
				{
					// Values go through Convert.ToString, so a null value becomes an empty string.
					fields.Add(new KeyValuePair<string, string>(field.Key.ToString(), Convert.ToString(field.Value)));
				}
				return new FormUrlEncodedContent(fields);
			}
			string boundary = Guid.NewGuid().ToString("N");
			MultipartFormDataContent content = new MultipartFormDataContent(boundary);
			// Replaces the default header, which quotes the boundary, with one that carries it
			// unquoted.
			content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=" + boundary);
			foreach (DictionaryEntry field in form)
			{
				Data data = field.Value as Data;
				HttpContent part;
				ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue("form-data");
				// Field names are sent in quotes.
				disposition.Name = "\"" + field.Key + "\"";
				if (data == null)
				{
					part = new StringContent(Convert.ToString(field.Value));
				}
				else
				{
					// Missing bytes give an empty part, with octet-stream as the type and "file"
					// as the name when none are set.
					part = new ByteArrayContent(data.data ?? new byte[0]);
					part.Headers.ContentType = MediaTypeHeaderValue.Parse(string.IsNullOrEmpty(data.mimeType) ? "application/octet-stream" : data.mimeType);
					disposition.FileName = "\"" + (data.fileName ?? "file") + "\"";
				}
				part.Headers.ContentDisposition = disposition;
				content.Add(part);
			}
			return content;
		}
	}
}
