/*
 * Keeps the investigation catalogue and the installed investigation packages on device storage.
 * LoadAvailableInvestigations fetches the catalogue from the backend client and saves it to
 * investigations.json, which GetInvestigations reads back. InstallInvestigationPackage downloads
 * the latest package zip to the cache. It then unpacks the content files and data.json into the
 * packages directory, unpacks each scene's analysis web content into a folder of its own, and
 * records the version number last. LoadInvestigation, the version lookup, the installation check
 * and uninstall all build their paths from GetInvestigationLocalPackagesDirectory, so they see
 * only packages installed under the current package format version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Tormenex.Manager.Game.InvestigationDefinitionPackages.Dto.JsonDefinition;
using Tormenex.Mobile.Forms.Services.ExceptionTracker;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService;
using Tormenex.Mobile.Forms.Services.FrontendPlayerAppService.Dto;
using Xamarin.Essentials;

namespace Tormenex.Mobile.Forms.Services.InvestigationDataStore
{
    public class InvestigationDataStore
    {
        /// <summary>
        /// Backend client that supplies both the catalogue and the latest package info for an id.
        /// </summary>
        private readonly FrontendPlayerAppServiceClient _frontendPlayerAppServiceClient;
        /// <summary>
        /// Used only to record exceptions hit while reading a version file.
        /// </summary>
        private readonly IExceptionTracker _exceptionTracker;

        public InvestigationDataStore(
            FrontendPlayerAppServiceClient frontendPlayerAppServiceClient,
            IExceptionTracker exceptionTracker)
        {
            _frontendPlayerAppServiceClient = frontendPlayerAppServiceClient;
            _exceptionTracker = exceptionTracker;
        }

        /// <summary>
        /// Static, so every instance reads and writes the same catalogue file.
        /// </summary>
        private static readonly string s_filePath = Path.Combine(FileSystem.AppDataDirectory, "investigations.json");

        /// <summary>
        /// Returns an empty list when no catalogue has been saved yet; reading and parsing run on
        /// the thread pool.
        /// </summary>
        public async Task<List<InvestigationDto>> GetInvestigations()
        {
            var investigations = new List<InvestigationDto>();
            if (File.Exists(s_filePath))
            {
                investigations =
                    await Task.Run(
                        () =>
                            JsonConvert.DeserializeObject<List<InvestigationDto>>(
                                File.ReadAllText(s_filePath)));
            }
            return investigations;
        }

        public async Task LoadAvailableInvestigations()
        {
            var investigations = await _frontendPlayerAppServiceClient.GetAvailableInvestigations();
            // A null answer from the service leaves the saved catalogue untouched.
            if (investigations != null)
            {
                // Written beside the catalogue and moved over it, so a reader never gets a half-written file.
                var tmpFilePath = $"{s_filePath}.{Guid.NewGuid():N}";
                // The temporary name carries a fresh Guid, so two overlapping loads never write
                // the same temporary file; the overwrite flag lets the move replace an existing
                // catalogue.
                await Task.Run(() => { File.WriteAllText(tmpFilePath, JsonConvert.SerializeObject(investigations)); File.Move(tmpFilePath, s_filePath, true); });
            }
        }

        /// <summary>
        /// An investigation counts as installed when its data file, named by the bare id, exists;
        /// the version file plays no part.
        /// </summary>
        public bool GetInvestigationLocalInstallationState(Guid id)
        {
            return File.Exists(Path.Combine(GetInvestigationLocalPackagesDirectory(), id.ToString()));
        }

        /// <summary>
        /// The package format version segment is part of every package path; changing it makes all
        /// installed packages, version files and extracted content invisible to this store.
        /// </summary>
        public string GetInvestigationLocalPackagesDirectory()
        {
            return Path.Combine(FileSystem.AppDataDirectory, "investigationPackages", Constants.Backend.PackageFormatVersion.ToString());
        }

        /// <summary>
        /// The progress handler receives the downloaded fraction, from 0 to 1. The cancellation
        /// token reaches only the download, not the extraction.
        /// </summary>
        public async Task InstallInvestigationPackage(
            Guid id,
            Action<decimal> progressHandler = null,
            CancellationToken ct = default)
        {
            var investigationPackageInfo = await _frontendPlayerAppServiceClient.GetLatestInvestigationPackage(id);
            using var httpClient = new HttpClient();
            // The zip is first saved under a random name in the cache directory.
            var tmpFilePath = Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid().ToString());
            var sourceDownloadFileUrl = $"{Constants.Backend.FilesBaseUrl}/api/file/download?id={HttpUtility.UrlEncode(investigationPackageInfo.FileId.ToString())}";
            var targetDirectory = GetInvestigationLocalPackagesDirectory();
            // Created before downloading; CreateDirectory does nothing when the directory already
            // exists.
            Directory.CreateDirectory(targetDirectory);
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the body streams
                // in chunks and progress can be reported during the download.
                using var downloadResponse =
                    await httpClient.GetAsync(
                        new Uri(sourceDownloadFileUrl),
                        HttpCompletionOption.ResponseHeadersRead,
                        ct);
                // A failed status throws here, before the temporary file exists; the finally block
                // still runs, and File.Delete ignores a missing file.
                downloadResponse.EnsureSuccessStatusCode();
                using (var stream = await downloadResponse.Content.ReadAsStreamAsync())
                using (var tmpFs = File.OpenWrite(tmpFilePath))
                {
                    byte[] buffer = new byte[81920];
                    var bytesRead = 0;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, ct)) > 0)
                    {
                        await tmpFs.WriteAsync(buffer, 0, bytesRead);
                        // Needs a Content-Length header; for example, 20,000,000 bytes written of
                        // 80,000,000 reports 0.25.
                        progressHandler?.Invoke((decimal)tmpFs.Position / downloadResponse.Content.Headers.ContentLength.Value);
                    }
                }

                // Task.Run with an async lambda returns a task that completes only after the inner
                // awaits finish, so the version file is written before this await ends.
                await Task.Run(
                    async () =>
                    {
                        using (var zip = System.IO.Compression.ZipFile.OpenRead(tmpFilePath))
                        {
                            // Entries are written by their bare Name, which flattens any folders
                            // inside the zip, and existing files are overwritten.
                            foreach (var entry in zip.Entries.Where(o => o.FullName != "data.json"))
                            {
                                var path = Path.Combine(targetDirectory, entry.Name);
                                entry.ExtractToFile(path, true);
                            }

                            // data.json is stored under the investigation id with no extension;
                            // the zip must contain it, because GetEntry returns null otherwise.
                            zip.GetEntry("data.json").ExtractToFile(Path.Combine(targetDirectory, id.ToString()), true);

                            // Reads back the file extracted just above, so it must come after that
                            // line.
                            var investigation = await LoadInvestigation(id);

                            foreach (var scene in investigation?.Chapters?.SelectMany(o => o.Scenes))
                            {
                                if (scene.AnalysisWebContentFileId.HasValue)
                                {
                                    // The analysis zip is expected among the files extracted
                                    // above, named by its file id.
                                    using (var analysisZip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(targetDirectory, scene.AnalysisWebContentFileId.ToString())))
                                    {
                                        var analysisDirectory = Path.Combine(targetDirectory, string.Format("{0}_dir", scene.AnalysisWebContentFileId));

                                        // The two-argument ExtractToDirectory throws when a target
                                        // file already exists, so a folder left from an earlier
                                        // install is cleared first.
                                        if (Directory.Exists(analysisDirectory))
                                        {
                                            Directory.Delete(analysisDirectory, true);
                                        }

                                        Directory.CreateDirectory(analysisDirectory);

                                        System.IO.Compression.ZipFileExtensions.ExtractToDirectory(analysisZip, analysisDirectory);
                                    }
                                }
                            }
                        }

                        // Written last, so an exception at any earlier step records no new version
                        // number.
                        File.WriteAllText(Path.Combine(targetDirectory, $"{id}.version"), investigationPackageInfo.VersionNumber.ToString());
                    });
            }
            finally
            {
                // The downloaded zip is only a step: it goes whether the install succeeded or not.
                File.Delete(tmpFilePath);
            }
        }

        /// <summary>
        /// Throws when the package is not installed, because the data file is read directly.
        /// </summary>
        public Task<InvestigationJsonDto> LoadInvestigation(Guid id)
        {
            return Task.Run(
                () => { return JsonConvert.DeserializeObject<InvestigationJsonDto>(File.ReadAllText(Path.Combine(GetInvestigationLocalPackagesDirectory(), id.ToString()))); });
        }

        /// <summary>
        /// Returns -1 when the version file is missing or its content is not an integer; a file
        /// holding 7 gives 7, and one holding abc gives -1.
        /// </summary>
        public Task<int> GetInvestigationPackageVersionNumber(Guid id)
        {
            return Task.Run(
                () =>
                {
                    try
                    {
                        var versionFilePath =
                            Path.Combine(GetInvestigationLocalPackagesDirectory(), $"{id}.version");
                        if (File.Exists(versionFilePath))
                        {
                            if (int.TryParse(File.ReadAllText(versionFilePath), out var versionNumber))
                            {
                                return versionNumber;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read errors are reported and swallowed, so callers get -1 instead of an
                        // exception.
                        _exceptionTracker.TrackException(ex);
                    }

                    return -1;
                });
        }

        /// <summary>
        /// Deletes this investigation's data and version files; the other installed investigations
        /// and the content files they may share stay.
        /// </summary>
        public Task UninstallInvestigationPackage(Guid id)
        {
            var targetDirectory = GetInvestigationLocalPackagesDirectory();
            // File.Delete ignores missing files but throws when the directory is missing, hence
            // this check.
            if (Directory.Exists(targetDirectory))
            {
                File.Delete(Path.Combine(targetDirectory, id.ToString()));
                File.Delete(Path.Combine(targetDirectory, $"{id}.version"));
            }

            // All the work above is synchronous, so the returned task is already complete.
            return Task.CompletedTask;
        }
    }
}
