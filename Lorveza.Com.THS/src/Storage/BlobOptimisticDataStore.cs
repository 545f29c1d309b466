/*
 * Keeps named text blocks as blobs and guards every write with the blob's ETag. GetData downloads
 * a block and records its ETag in a dictionary shared by all calls; a missing block is first
 * created holding the seed value. TryOptimisticWrite uploads only while that recorded ETag still
 * matches, then records the new one. A caller therefore reads a block before its first write, and
 * reads it again after a false result. The async methods run the same synchronous code on the
 * thread pool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Lorveza.Com.THS.Storage.Interfaces;

namespace Lorveza.Com.THS.Storage
{
    /// <summary>
    /// IOptimisticDataStore over Azure Blob storage: one blob per block name in a container of its
    /// own. A write only succeeds while the blob still has the ETag seen by the last read.
    /// </summary>
    public class BlobOptimisticDataStore : IOptimisticDataStore
    {
        private readonly BlobContainerClient _containerClient;
        private readonly string _seedValue;
        /// <summary>
        /// Latest ETag per block name, set by reads and by successful writes; every access takes
        /// _blobETagsLock.
        /// </summary>
        private readonly IDictionary<string, ETag> _blobETags = new Dictionary<string, ETag>();
        private readonly object _blobETagsLock = new object();

        public BlobOptimisticDataStore(string connectionString, string containerName, string seedValue)
        {
            _containerClient = new BlobContainerClient(connectionString, containerName);
            _seedValue = seedValue;
        }

        public bool Init()
        {
            try
            {
                _containerClient.CreateIfNotExists();
                return _containerClient.Exists();
            }
            catch (Exception)
            {
                // Any exception from creating or checking the container is reported as false, not
                // thrown.
                return false;
            }
        }

        public string GetData(string blockName)
        {
            var blobClient = _containerClient.GetBlobClient(blockName);
            try
            {
                var content = blobClient.DownloadContent().Value;
                // Recording the ETag here is what lets a later TryOptimisticWrite on this block
                // succeed.
                SetETag(blockName, content.Details.ETag);
                return content.Content.ToString();
            }
            catch (RequestFailedException ex) when (ex.Status == 404)
            {
                // A new block starts at the seed value, written only if no one else created it first.
                try
                {
                    // IfNoneMatch = ETag.All makes the upload fail when a blob of this name
                    // already exists.
                    var info = blobClient.Upload(BinaryData.FromString(_seedValue),
                        new BlobUploadOptions { Conditions = new BlobRequestConditions { IfNoneMatch = ETag.All } }).Value;
                    SetETag(blockName, info.ETag);
                    return _seedValue;
                }
                catch (RequestFailedException ex2) when (ex2.Status == 409 || ex2.Status == 412)
                {
                    // Another writer created the blob between the failed download and this upload;
                    // reading again returns its content and ETag.
                    return GetData(blockName);
                }
            }
        }

        public Task<string> GetDataAsync(string blockName)
        {
            return Task.Run(() => GetData(blockName));
        }

        /// <summary>
        /// False when the blob changed since it was last read here (or was never read).
        /// </summary>
        public bool TryOptimisticWrite(string blockName, string data)
        {
            ETag eTag;
            lock (_blobETagsLock)
            {
                if (!_blobETags.TryGetValue(blockName, out eTag))
                    return false;
            }
            try
            {
                var info = _containerClient.GetBlobClient(blockName).Upload(BinaryData.FromString(data),
                    new BlobUploadOptions { Conditions = new BlobRequestConditions { IfMatch = eTag } }).Value;
                SetETag(blockName, info.ETag);
                return true;
            }
            catch (RequestFailedException ex) when (ex.Status == 409 || ex.Status == 412)
            {
                // The stored ETag is left as it was, so every retry fails until GetData is called
                // again.
                return false;
            }
        }

        public Task<bool> TryOptimisticWriteAsync(string blockName, string data)
        {
            return Task.Run(() => TryOptimisticWrite(blockName, data));
        }

        private void SetETag(string blockName, ETag eTag)
        {
            lock (_blobETagsLock)
            {
                _blobETags[blockName] = eTag;
            }
        }
    }
}
