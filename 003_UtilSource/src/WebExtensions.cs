/*
 * Runs web requests on a BackgroundWorker and reports the outcome through callbacks, with helpers
 * to write a string body and read a string response. Send passes the callback either a response or
 * the exception, and can optionally treat HTTP 404 and 403 as ordinary responses. DownloadFile
 * streams the body to a local file and reports progress as a fraction from 0 to 1 when the length
 * is known. It finishes with a FileDownloadResult. The callbacks run from RunWorkerCompleted and
 * ProgressChanged, which BackgroundWorker raises on the starting thread's synchronization context
 * when one exists.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace Util
{
	public static class WebExtensions
	{
		public static void Send(this WebRequest request, Action<WebResponse, Exception> response, bool catchNotFound = false, bool catchForbidden = false)
		{
			using (var bgw = new BackgroundWorker())
			{
				bgw.DoWork += (sender, eventArgs) =>
				{
					try
					{
						eventArgs.Result = request.GetResponse();
					}
					catch (Exception e)
					{
						eventArgs.Result = e;
						// The exception stays the result unless a requested 404 or 403 status is
						// found on the WebException's HTTP response. That response then replaces
						// the exception and reaches the callback like a normal response.
						if (catchForbidden || catchNotFound)
						{
							if (e is WebException)
							{
								var webException = ((WebException)e);
								var webExceptionResponse = webException.Response as HttpWebResponse;

								if (webExceptionResponse != null)
								{
									if (catchNotFound && webExceptionResponse.StatusCode == HttpStatusCode.NotFound)
									{
										eventArgs.Result = webExceptionResponse;
									}
									if (catchForbidden && webExceptionResponse.StatusCode == HttpStatusCode.Forbidden)
									{
										eventArgs.Result = webExceptionResponse;
									}
								}
							}
						}
					}
				};

				bgw.RunWorkerCompleted += (sender, eventArgs) =>
				{
					// Result is either an Exception or a WebResponse, so the callback gets one
					// argument set and the other null.
					if (eventArgs.Result is Exception)
					{
						response.InvokeIfNotNull(null, (Exception)eventArgs.Result);
					}
					else
					{
						response.InvokeIfNotNull((WebResponse)eventArgs.Result, null);
					}
				};

				bgw.RunWorkerAsync();
			}
		}

		public static void DownloadFile(this WebRequest request, String localFilename, Action<Single> progressCallback, Action<FileDownloadResult, Exception> responseCallback)
		{
			using (var worker = new BackgroundWorker())
			{
				worker.WorkerReportsProgress = true;

				worker.DoWork += (sender, eventArgs) =>
				{
					WebResponse response = null;
					try
					{
						response = request.GetResponse();

						// A JSON content type is taken as an error reply. The body is logged, no
						// file is written, and the false result ends as UnknownError.
						if (response.ContentType.StartsWith("application/json"))
						{
							Log.WriteLine(string.Format("File download result has json content type, so something went wrong. Result is: {0}", response.ReadResponseString()));
							eventArgs.Result = false;
							return;
						}
						else
						{
							using (var fileStream = response.GetResponseStream())
							{
								using (var localFileStream = System.IO.File.Create(localFilename))
								{
									// loop to read & write to file
									fileStream.ReadTimeout = 24 * 60 * 60 * 1000;
									// The read timeout above is 24 * 60 * 60 * 1000 = 86,400,000
									// ms, one day. Each read copies at most 8192 bytes.
									byte[] buffer = new byte[8192];
									int cb;
									long fileLength = 0;
									while ((cb = fileStream.Read(buffer, 0, buffer.Length)) > 0)
									{
										localFileStream.Write(buffer, 0, cb);
										fileLength += cb;
										if (response.ContentLength > 0)
										{
											// Percent of ContentLength written so far: 4096 of
											// 16384 bytes gives 25, which ProgressChanged turns
											// into 0.25f. No progress is reported when the server
											// gives no length (-1).
											worker.ReportProgress((int)(fileLength * 100 / response.ContentLength));
										}
									}
								}
							}
						}

						eventArgs.Result = true;
					}
					catch (Exception e)
					{
						eventArgs.Result = e;
					}
					finally
					{
						if (response != null)
						{
							// Runs in finally, so the response is closed on the success, JSON and
							// exception paths alike.
							response.Close();
						}
					}
				};

				worker.ProgressChanged += (sender, args) =>
				{
					progressCallback.InvokeIfNotNull(args.ProgressPercentage * 0.01f);
				};

				worker.RunWorkerCompleted += (sender, eventArgs) =>
				{
					if (eventArgs.Result is Exception)
					{
						responseCallback.InvokeIfNotNull(FileDownloadResult.Exception, (Exception)eventArgs.Result);
					}
					else
					{
						// Here Result is the bool set in DoWork: true maps to Successful and false
						// to UnknownError.
						responseCallback.InvokeIfNotNull((bool)eventArgs.Result ? FileDownloadResult.Successful : FileDownloadResult.UnknownError, null);
					}
				};

				worker.RunWorkerAsync();
			}
		}

		public static void WriteRequestString(this WebRequest request, string content)
		{
			if (request == null)
			{
				return;
			}

			using (var st = request.GetRequestStream())
			{
				using (var stOut = new StreamWriter(st))
				{
					stOut.Write(content);
				}
			}
		}

		public static string ReadResponseString(this WebResponse response)
		{
			if (response == null)
			{
				return null;
			}

			using (var streamResponse = response.GetResponseStream())
			{
				if (streamResponse != null)
				{
					using (var streamRead = new StreamReader(streamResponse))
					{
						return streamRead.ReadToEnd();
					}
				}
			}
			return null;
		}

		public enum FileDownloadResult
		{
			UnknownError,
			Successful,
			Exception
		}
	}
}
