/*
 * Presents a single CloudFileModel, given at construction, as an IFileService, so code that reads
 * through that interface can consume an already chosen cloud file.
 */
using SyranexWebAPI.Models;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.Models;

namespace BelneNor.Services
{
    public partial class CloudFilePickerService : IFileService
    {
        public CloudFileModel CloudFile { get; private set; }

        public StorageProviderType StorageProvider => StorageProviderType.CloudFile;
        public IEnumerable<string> RootFolderPath { get; set; }
        public IEnumerable<string> DefaultFolderPath { get; set; }

        public CloudFilePickerService(CloudFileModel cloudFile)
        {
            CloudFile = cloudFile;
        }

        /// <summary>
        /// The request path is never consulted: any path counts as existing whenever a model was
        /// supplied, and OpenFile then returns that model's stream.
        /// </summary>
        public Task<bool> FileExists(PathRequest request)
        {
            return Task.FromResult(CloudFile != null);
        }

        public Task<Stream> OpenFile(PathRequest request)
        {
            return Task.FromResult(CloudFile.Stream);
        }
    }
}
