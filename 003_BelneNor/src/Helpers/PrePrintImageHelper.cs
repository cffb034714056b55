using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using FluentFTP;
using CymeNia.Logging;

namespace BelneNor.Helpers
{
	/// <summary>
	/// Defines logic to manage PrePrints.
	/// </summary>
	public static class PrePrintImageHelper
	{
		/// <summary>
		/// SyranexID FTP site from which PrePrint images are downloaded.
		/// </summary>
		private const string _prePrintFtp                          = "ftp.ts.bradyid.com";

		/// <summary>
		/// Directory on FTP site storing PrePrint image files.
		/// </summary>
		private const string _prePrintDirectory                    = "/AutoEase/pngs/";

		/// <summary>
		/// Path of the directory on the local file system where PrePrint images are stored.
		/// </summary>
		private static readonly string _prePrintImageFolderPath    = Path.Combine(AppSettings.ApplicationUserFilesDirectoryPath, "PrePrintedImages");

		/// <summary>
		/// Semaphore to enforce all-or-nothing access (i.e. susynchronous behavior) to PrePrint images downloaded from the remote SyranexID site.
		/// </summary>
		private static readonly SemaphoreSlim        _semaphore    = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Given the specified Y-Number, returns the file path of its PrePrint image, if the image has already been downloaded.
		/// </summary>
		/// <param name="yNumber">Y-Number for which to retrieve the file path of a downloaded PrePrint image.</param>
		/// <returns>The file path of the PrePrint image downloaded for the specified Y-Number; otherwise <c>null</c> indicating that the PrePrint image has not yet been downloaded.</returns>
		public static string GetPrePrintImageFullPath(string yNumber)
		{
			string image = GetFullPathForYNumber(yNumber);
			if (!File.Exists(image))
			{
				return null;
			}

			return image;
		}

		/// <summary>
		/// From the SyranexID remote site, asynchronously downloads the PreImage PNG file corresponding to the specified Y-Number.
		/// </summary>
		/// <param name="yNumber">Y-Number for which to download a corresponding PrePrint image.</param>
		/// <returns>The file path of the downloaded PrePrint image.</returns>
		public static async Task<string> DownloadPrePrintAsync(string yNumber)
		{
			string image = null;
			try
			{
				// Serializes downloads, so a second caller for the same Y-Number waits, then finds
				// the finished file and returns it.
				await _semaphore.WaitAsync();
				if (string.IsNullOrWhiteSpace(yNumber))
				{
					// Thrown after the semaphore is taken. The catch logs it and the finally
					// releases it, and image is still null, so nothing is deleted.
					throw new ArgumentNullException(nameof(yNumber), "Invalid y-number specified.");
				}

				// Any existing file counts as downloaded, whatever its size.
				image = GetPrePrintImageFullPath(yNumber);
				if (image != null)
				{
					return image;
				}

				if (!Directory.Exists(_prePrintImageFolderPath))
				{
					Directory.CreateDirectory(_prePrintImageFolderPath);
				}

				image = GetFullPathForYNumber(yNumber);
				// For Y-Number "Y123" this is "/AutoEase/pngs/Y123.png", saved locally as
				// "Y123.png" under PrePrintedImages.
				var prePrintFile = $"{_prePrintDirectory}{yNumber}.png";
				using (FtpClient client = new FtpClient(_prePrintFtp))
				{
					client.Connect();
					using (FileStream fileStream = File.Create(image))
					{
						if (!client.DownloadStream(fileStream, prePrintFile))
						{
							throw new Exception($"Failed to download pre-print for y-number {yNumber}.");
						}

						return image;
					}
				}
			}
			catch (Exception exception)
			{
				// Removes a partially written file so GetPrePrintImageFullPath never reports a
				// failed download as present.
				if (image != null && File.Exists(image))
				{
					File.Delete(image);
				}

				ProxyLogger.Instance.Error(typeof(PrePrintImageHelper), exception, $"Error downloading pre-print for y-number {yNumber}: {exception.Message}.");
				// The caller still receives the original exception after logging.
				throw;
			}
			finally
			{
				_semaphore.Release();
			}
		}

		/// <summary>
		/// Given the specified Y-Number, returns the full path to its corresponding PNG file downloaded (or to be downloaded) from the remote SyranexID site.
		/// </summary>
		/// <param name="yNumber">Y-Number for which to return its corresponding file path</param>
		/// <returns>The file path corresponding to the specified Y-Number.</returns>
		private static string GetFullPathForYNumber(string yNumber)
		{
			return Path.Combine(_prePrintImageFolderPath, yNumber) + ".png";
		}
	}
}
