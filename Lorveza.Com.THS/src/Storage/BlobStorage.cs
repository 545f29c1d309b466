/*
 * Wraps one Azure Blob Storage account for the app, keeping a single shared client built from a
 * connection constant and a local images folder under the app data directory. Methods that rely on
 * the cached container list first run BlobStorageInitAsync when BlobContainers is null; that call
 * lists the account's containers and creates the default "ths-images" container if it is absent.
 * Upload, download, copy, rename and delete calls get a container client on each call and fall
 * back to the default container when no name is given. Many methods catch exceptions and report
 * failure through return values such as false, null or 2 instead of throwing.
 */
namespace Lorveza.Com.THS.Storage
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Azure;
	using Azure.Storage.Blobs;
	using Azure.Storage.Blobs.Models;
	using Azure.Storage.Blobs.Specialized;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Lorveza.Com.THS.Strings;
	using Lorveza.Com.THS.Constants;

	public class BlobStorage
	{
		private const string DmaContainerName = "ths-images";
		/// <summary>
		/// Static, but assigned by the private constructor, which runs once when Instance is
		/// initialized.
		/// </summary>
		private static string _localImageFolder;
		/// <summary>
		/// The constructor is private, so this field holds the only instance; creating it also
		/// creates the images folder and the service client.
		/// </summary>
		public static BlobStorage Instance = new BlobStorage();

		public BlobServiceClient AzureBlobServiceClient { get; private set; }
		public Dictionary<string, BlobContainerItem> BlobContainers { get; private set; }

		private BlobStorage()
		{
			// UWP gets a backslash separator and other platforms a forward slash. CreateDirectory
			// does nothing when the folder already exists.
			_localImageFolder = DeviceInfo.Platform == DevicePlatform.UWP ? $"{FileSystem.AppDataDirectory}\\images" : $"{FileSystem.AppDataDirectory}/images";
			Directory.CreateDirectory(_localImageFolder);
			AzureBlobServiceClient = new BlobServiceClient(CONSTANT.BlobStorageConnString);
		}

		public async Task BlobStorageInitAsync()
		{
			try
			{
				if (AzureBlobServiceClient == null)
				{
					AzureBlobServiceClient = new BlobServiceClient(CONSTANT.BlobStorageConnString);
				}

				var errors = string.Empty;
				var items = await ListContainers();
				// ListContainers swallows errors and returns whatever it collected, so a failed
				// listing leaves this dictionary empty and the code below tries to create the
				// default container.
				BlobContainers = items.ToDictionary(k => k.Name, v => v);
				if (!BlobContainers.ContainsKey(DmaContainerName))
				{
					try
					{
						// No public access: the blobs are read and listed with the account's
						// credentials only.
						BlobContainerClient containerClient = await AzureBlobServiceClient.CreateBlobContainerAsync(DmaContainerName, PublicAccessType.None);
						var containerExists = await containerClient.ExistsAsync();
						if (containerExists)
						{
							// The name is passed as a prefix, so the first container whose name
							// starts with it is cached. An empty result makes the indexer throw,
							// and the catch below records the error.
							var containerItems = await ListContainers(DmaContainerName);
							BlobContainers.Add(DmaContainerName, containerItems[0]);
						}
						else // should never get here but...
							errors = "An error was encountered while attempting to create a blob container.";

					}
					catch (Exception)
					{
						errors = "An error was encountered while attempting to create a blob container.";
					}
				}

				// Any recorded error shows the same generic alert on the main page; the text
				// stored in errors is not shown.
				if (errors != string.Empty)
				{
					await Application.Current.MainPage.DisplayAlert("Error", "Failed to connect storage server.", Strings.AppStrings.OK);
				}

			}
			catch (Exception)
			{
				// Failures outside the inner try, such as an alert that cannot be shown, go back
				// to the caller with their stack trace intact.
				throw;
			}
		}

		public async Task<List<BlobContainerItem>> ListContainers(string prefix = null, int? segmentSize = null)
		{
			var items = new List<BlobContainerItem>();

			try
			{
				// A null prefix lists every container, and segmentSize is only a page-size hint.
				// Metadata is requested so the cached items carry it.
				var asyncPages = AzureBlobServiceClient.GetBlobContainersAsync(BlobContainerTraits.Metadata, prefix: prefix).AsPages(pageSizeHint: segmentSize);
				await foreach (Page<BlobContainerItem> page in asyncPages)
				{
					foreach (var c in page.Values)
						items.Add(c);
				}
			}
			catch (RequestFailedException) {}
			catch (Exception) {}

			// On failure, the containers read before the error are still returned.
			return items;
		}

		public async Task<bool> UploadItem(string containerName, string localFilePath)
		{
			try
			{
				var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
				// Only the file name becomes the blob name, so files with the same name from
				// different folders overwrite one another, since overwrite is true.
				var fileName = Path.GetFileName(localFilePath);
				var blobClient = containerClient.GetBlobClient(fileName);

				// Open the file and upload its data
				using var uploadFileStream = File.OpenRead(localFilePath);
				await blobClient.UploadAsync(uploadFileStream, true);
				uploadFileStream.Close();

				return true;
			}
			catch (Exception) {}

			return false;
		}

		public async Task<string> DownloadBlobFile(string blobFileName, string downloadFolder = "", string containerName = "")
		{
			try
			{
				if (BlobContainers == null)
				{
					await BlobStorageInitAsync();
				}

				if (string.IsNullOrEmpty(containerName))
					containerName = DmaContainerName;

				string downloadFullName;

				// A non-empty downloadFolder only selects the second branch; its value is replaced
				// by a "downloads" folder under the app data directory.
				if (string.IsNullOrEmpty(downloadFolder))
				{
					downloadFolder = _localImageFolder;
					downloadFullName = Path.Combine(downloadFolder, blobFileName);
				}
				else
				{
					downloadFolder = Directory.CreateDirectory($"{FileSystem.AppDataDirectory}/downloads").FullName;
					// The extension starts at the last dot, so "a.b.jpg" gives ".jpg"; a name with
					// no dot gives none.
					var fileExt = Path.GetExtension(blobFileName);
					// The name uses UTC time down to ten-thousandths of a second plus the blob's
					// extension. Two downloads in the same tick get the same path, and File.Create
					// overwrites the earlier file.
					downloadFullName = Path.Combine(downloadFolder, $"dirree-{DateTime.UtcNow:yyMMdd-HHmmss-ffff}{fileExt}");
				}

				var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
				var blob = containerClient.GetBlobClient(blobFileName);
				// The download and its content stream are disposed when the method ends.
				using var download = (await blob.DownloadAsync()).Value;
				using var fsDownloadedFile = File.Create(downloadFullName);
				await download.Content.CopyToAsync(fsDownloadedFile);
				fsDownloadedFile.Close();

				return downloadFullName;
			}
			catch (Exception) {}

			// Null covers every failure, including a missing blob or container and a failed
			// initialization.
			return null;
		}

		/// <summary>
		/// fileName must have no extension: "abc" uploads local "abc.jpg" and "abc-thumbnail.jpg"
		/// to blobs of those names. The result is 0 when both uploads succeed and 2 on any
		/// exception, even if the main image was already uploaded.
		/// </summary>
		public async Task<int> UploadBlobFile(string fileName, string containerName = "", string ownerMemberId = "")
		{
			if (BlobContainers == null)
			{
				await BlobStorageInitAsync();
			}

			if (string.IsNullOrEmpty(containerName))
				containerName = DmaContainerName;

			var fullPath = Path.Combine(_localImageFolder, fileName + ".jpg");
			var thumbnailPath = Path.Combine(_localImageFolder, fileName + "-thumbnail.jpg");
			var errorCount = 0;
			var metadata = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(ownerMemberId))
				metadata.Add("ownerId", ownerMemberId);

			try
			{
				var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
				var blobClient = containerClient.GetBlobClient(fileName + ".jpg");

				// Open the file and upload its data
				using (var uploadFileStream = File.OpenRead(fullPath))
				{
					await blobClient.UploadAsync(uploadFileStream, true);
					uploadFileStream.Close();

					// Metadata is set after upload as a separate call, replacing the blob's
					// metadata with just the owner id.
					if (!string.IsNullOrEmpty(ownerMemberId))
						await blobClient.SetMetadataAsync(metadata);

					// upload thumbnail
					blobClient = containerClient.GetBlobClient(fileName + "-thumbnail.jpg");

					using var thumbnailUploadFileStream = File.OpenRead(thumbnailPath);
					await blobClient.UploadAsync(thumbnailUploadFileStream, true);
					thumbnailUploadFileStream.Close();

					if (!string.IsNullOrEmpty(ownerMemberId))
						await blobClient.SetMetadataAsync(metadata);

					return errorCount;
				}
			}
			catch (Exception) {}

			return 2;
		}

		/// <summary>
		/// Returns true once the service delete succeeds. If BlobContainers is still null, the
		/// cache lookup throws afterwards, and the catch still returns true because deleteSuccess
		/// was already set.
		/// </summary>
		public async Task<bool> DeleteContainer(string containerName)
		{
			var deleteSuccess = false;
			var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);

			try
			{
				await containerClient.DeleteAsync();
				deleteSuccess = true;

				//if success remove from the containers list
				if (BlobContainers.ContainsKey(containerName))
				{
					BlobContainers.Remove(containerName);
				}

				return true;
			}
			catch (RequestFailedException)
			{
				return deleteSuccess;
			}
			catch (Exception)
			{
				return deleteSuccess;
			}
		}

		public async Task<List<BlobItem>> GetAllBlobs(string containerName)
		{
			// List all blobs in a Container
			var blobItems = new List<BlobItem>();
			var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
			// A missing container gives an empty list. Unlike most methods here, service errors
			// from the existence check or the listing are not caught.
			if (!(bool)await containerClient.ExistsAsync())
				return blobItems;

			// GetBlobs is synchronous and fetches pages as the loop goes, so the whole container
			// is read before returning.
			var blobs = containerClient.GetBlobs();
			foreach (var blob in blobs)
			{
				blobItems.Add(blob);
			}

			return blobItems;
		}


		/// <summary>
		/// Returns true when the source blob does not exist. Only RequestFailedException is turned
		/// into false; other exceptions reach the caller.
		/// </summary>
		private async Task<bool> CopyBlobAsync2(string sourceBlobName, string destinationBlobName, string containerName = "")
		{
			if (BlobContainers == null)
			{
				await BlobStorageInitAsync();
			}

			if (string.IsNullOrEmpty(containerName))
				containerName = DmaContainerName;

			try
			{
				var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
				var sourceBlob = containerClient.GetBlobClient(sourceBlobName);
				var sourceExists = await sourceBlob.ExistsAsync();

				if (sourceExists)
				{
					var sourceLeaseBlob = sourceBlob.GetBlobLeaseClient();
					// A negative duration asks for an infinite lease, so the source stays leased
					// until it is broken below.
					await sourceLeaseBlob.AcquireAsync(TimeSpan.FromSeconds(-1));

					// Check the source blob's metadata and retrieve system properties
					var sourceProp = await sourceBlob.GetPropertiesAsync();

					// Copy the file within the storage account.
					var destinationBlob = containerClient.GetBlobClient(destinationBlobName);
					// This only starts a server-side copy; the method does not wait for it to
					// finish.
					await destinationBlob.StartCopyFromUriAsync(sourceBlob.Uri, accessTier: null,rehydratePriority: null);

					// Get lease state from properties
					var sourceProp2 = await sourceBlob.GetPropertiesAsync();

					// Break the lease before deleting; 
					if (sourceProp2.Value.LeaseState == LeaseState.Leased)
					{
						await sourceLeaseBlob.BreakAsync();

						// Get lease state from properties
						var sourceProp3 = await sourceBlob.GetPropertiesAsync();
						var leaseState = $"Lease state: {sourceProp3.Value.LeaseState}";
					}
				}
			}
			catch (RequestFailedException ex)
			{
				var es = ex.Message;
				return false;
			}

			return true;

		}

		public async Task<bool> CopyBlobAsync(string oldFilename, string newFilename, string containerName = "")
		{
			if (string.IsNullOrEmpty(containerName))
				containerName = DmaContainerName;

			// Passing false keeps the source blob, so this copy is a rename without the delete.
			return await RenameBlobAsync(oldFilename, newFilename, containerName, false);
		}

		public async Task<bool> RenameBlobAsync(string oldFilename, string newFilename, string containerName = "",
			bool isRename = true)
		{
			if (string.IsNullOrEmpty(containerName))
				containerName = DmaContainerName;

			var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
			try
			{
				//rename
				var oldBlob = containerClient.GetBlobClient(oldFilename);
				var newBlob = containerClient.GetBlobClient(newFilename);
				// The whole blob is held in memory, so its size is bounded by available memory.
				using (var stream = new MemoryStream())
				{
					await oldBlob.DownloadToAsync(stream);
					// DownloadToAsync leaves the position at the end; without the rewind, the
					// upload would send nothing.
					stream.Seek(0, SeekOrigin.Begin);
					// This overload does not overwrite, so an existing destination blob throws and
					// the method returns false.
					await newBlob.UploadAsync(stream);
					// The delete runs only after the upload succeeds. If it fails, both blobs
					// remain and the method returns false.
					if (isRename)
						await oldBlob.DeleteAsync();

					return true;
				}
			}
			catch (Exception) {
				return false;}
		}

		public async Task<bool> DeleteBlobAsync(string blobFilename, string containerName = "")
		{
			if (string.IsNullOrEmpty(containerName))
				containerName = DmaContainerName;

			var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);
			try
			{
				// Deleting a missing blob throws, so it returns false.
				await containerClient.GetBlobClient(blobFilename).DeleteAsync();
			}
			catch (Exception) {return false;}

			return true;
		}
		/// <summary>
		/// Exercises the service: it lists blobs in two containers, then either reads the
		/// properties of "sunflower.jpg" in an existing container or creates the container and
		/// uploads the local file there.
		/// </summary>
		public async Task TestBlobStorage(string containerName = "")
		{
			if (BlobContainers == null)
			{
				await BlobStorageInitAsync();
			}

			var blobList = await GetAllBlobs(DmaContainerName);
			var blobList2 = await GetAllBlobs("test-container");

			var sourceImageFileName = "sunflower.jpg";

			var properties = await AzureBlobServiceClient.GetAccountInfoAsync();

			if (string.IsNullOrEmpty(containerName))
				containerName = "test-container2";
			var containerClient = AzureBlobServiceClient.GetBlobContainerClient(containerName);

			var containerExists = containerClient.Exists();
			if (containerExists)
			{
				var uri = containerClient.Uri;

				var blobClient = containerClient.GetBlobClient(sourceImageFileName);
				var blobProperties = await blobClient.GetPropertiesAsync();
				var length = blobProperties.Value.ContentLength;
				var typ = blobProperties.Value.ContentType;
				var bType = blobProperties.Value.BlobType;
				var kv = blobProperties.Value.Metadata;
				foreach (var item in blobProperties.Value.Metadata)
				{
					var key = $"\tKey: {item.Key}";
					var value = $"\tValue: {item.Value}";
				}

			}
			else
			{
				// Unlike the default container, this one is created with public read access to its
				// blobs and container listing.
				containerClient = await AzureBlobServiceClient.CreateBlobContainerAsync(containerName, PublicAccessType.BlobContainer);
				var createdContainerExists = await containerClient.ExistsAsync();
				if (createdContainerExists)
				{
					var containerItems = await ListContainers(containerName);
				}

				var fileName = Path.Combine(_localImageFolder, sourceImageFileName);
				if (!File.Exists(fileName))
				{
					await Application.Current.MainPage.DisplayAlert("Error", $"File '{fileName}' not found!", Strings.AppStrings.OK);
					// Returning here skips the id generation call at the end.
					return;
				}
				else
				{
					var blobClient = containerClient.GetBlobClient(sourceImageFileName);

					using var uploadFileStream = File.OpenRead(fileName);
					await blobClient.UploadAsync(uploadFileStream, true);
					uploadFileStream.Close();

					var blobExists = await blobClient.ExistsAsync();
					if ((bool)blobExists)
					{
						IDictionary<string, string> metadata = new Dictionary<string, string>();
						metadata.Add("docType", "jpg");
						// The indexer adds the key or replaces its value, unlike Add, which throws
						// on a duplicate key.
						metadata["category"] = "dmp";
						await blobClient.SetMetadataAsync(metadata);
					}
				}

			}

			UniqueIdGenerator.Instance.NextId("test-sequence");
		}
	}

}
