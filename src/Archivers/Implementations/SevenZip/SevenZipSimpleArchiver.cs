/*
 * Packs one in-memory file into a 7z archive and unpacks every file entry from an in-memory
 * archive, each on a thread-pool task. The static constructor resolves the native library path
 * once and builds the shared config and LZMA Normal settings used by both methods. A 32-bit
 * process or an OS other than Windows or Linux makes the first use of the type fail.
 */
using System.Runtime.InteropServices;
using Archivers.Data;
using Archivers.Interfaces;
using SevenZip;

namespace Archivers.Implementations.SevenZip;

public class SevenZipSimpleArchiver : ISevenZipArchiver
{
    private static string NativeLibraryPath;
    private static readonly ArchiveConfig _config;
    private static readonly CompressProperties _compressProperties;


    /// <summary>
    /// Runs once before first use; an exception from GetDefaultLibraryPath surfaces as a
    /// TypeInitializationException and the type stays unusable.
    /// </summary>
    static SevenZipSimpleArchiver()
    {
        NativeLibraryPath = GetDefaultLibraryPath();
        _config = new ArchiveConfig()
        {
            NativeLibraryPath = NativeLibraryPath
        };
        _compressProperties = new CompressProperties()
        {
            CompressionLevel = CompressionLevel.Normal,
            CompressionMethod = CompressionMethod.Lzma
        };
    }
    
    public async Task<(string, byte[])> CompressAsync(string fileName, byte[] content,
        CancellationToken token = new CancellationToken())
    {
        // Throws before queuing work if already cancelled; inside the task the token is not
        // checked, so compression then runs to completion.
        token.ThrowIfCancellationRequested();
        return await Task.Run(() =>
        {
            using var outputStream = new MemoryStream();

            using (ArchiveWriter writer =
                new ArchiveWriter(ArchiveFormat.SevenZip, outputStream, false, null, _config))
            using (var inputStream = new MemoryStream(content))
            {
                writer.AddFile(fileName, inputStream, false);

                writer.Compress(_compressProperties);
            }

            // Only the last extension changes, so "docs/a.tar.gz" becomes "docs/a.tar.7z";
            // outputStream is still open because only the inner block has ended.
            return (Path.ChangeExtension(fileName, ".7z"), outputStream.ToArray());
        }, token);
    }

    public async Task<List<ExtractedFile>> ExtractAsync(byte[] archive, CancellationToken token = new CancellationToken())
    {
        token.ThrowIfCancellationRequested();
        return await Task.Run(() =>
        {
            List<ExtractedFile> extracted = [];
            using var stream = new MemoryStream(archive);
            using ArchiveReader reader = new ArchiveReader(stream, false, null, _config);
            // Cancellation is seen only between entries and discards everything extracted so far.
            foreach (var entry in reader.Entries)
            {
                token.ThrowIfCancellationRequested();
                if (!entry.IsDirectory)
                {
                    using var entryStream = new MemoryStream();
                    // One index per call, so the callback's stream receives only this entry's
                    // bytes.
                    IndexList indexList = new IndexList(new[] { entry.Index });
                    reader.Extract(indexList,
                        e => entryStream,
                        ArchiveFlags.None);

                    extracted.Add(new ExtractedFile()
                    {
                        Name = entry.Path,
                        File = entryStream.ToArray()
                    });
                }
            }

            return extracted;
        }, token);
    }
    
    /// <summary>
    /// Resolves the native library under runtimes beside the application: 7z.dll for win-x64, 7z.so
    /// for linux-x64.
    /// </summary>
    private static string GetDefaultLibraryPath()
    {
        if (!Environment.Is64BitProcess)
        {
            throw new PlatformNotSupportedException("x32 not supported");
        }
        
        string runtimesDirectory = Path.Combine(AppContext.BaseDirectory, "runtimes");
        
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Path.Combine(runtimesDirectory, "win-x64\\native", "7z.dll");
        }
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return Path.Combine(runtimesDirectory, "linux-x64/native", "7z.so");
        }
        
        throw new PlatformNotSupportedException();
    }
}
