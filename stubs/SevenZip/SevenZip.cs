/*
 * Stand-in for the SevenZip wrapper library of native 7-Zip: only the members that Archivers calls,
 * handing the real work to the 7zz program of Debian's 7zip package. It loads no native library and
 * always writes 7z; the format, config, flags, bool and options arguments are taken and unused.
 */
using System.Diagnostics;
using System.Text;

namespace SevenZip;

public enum ArchiveFormat { SevenZip }
public enum CompressionLevel { Normal = 5 }
public enum CompressionMethod { Lzma }
public enum ArchiveFlags { None }

public class ArchiveConfig
{
    public string NativeLibraryPath { get; set; }
}

public class CompressProperties
{
    public CompressionLevel CompressionLevel { get; set; }
    public CompressionMethod CompressionMethod { get; set; }
}

public class IndexList(IEnumerable<int> indexes) : List<int>(indexes);

public record ArchiveEntry(int Index, string Path, bool IsDirectory);

public class ArchiveWriter : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string _archive;
    private readonly List<string> _paths = [];
    private readonly Stream _stream;

    public ArchiveWriter(ArchiveFormat format, Stream stream, bool leaveOpen, object options, ArchiveConfig config)
    {
        _archive = _folder + ".7z";
        _stream = stream;
    }

    public void AddFile(string archivePath, Stream data, bool leaveOpen)
    {
        string file = Path.Combine(_folder, archivePath);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (var output = File.Create(file))
        {
            data.CopyTo(output);
        }
        _paths.Add(archivePath);
    }

    public void Compress(CompressProperties properties)
    {
        SevenZipTool.Run(_folder, Stream.Null, ["a", "-t7z", $"-m0={properties.CompressionMethod}",
            $"-mx={(int)properties.CompressionLevel}", _archive, "--", .. _paths]);
        using var archive = File.OpenRead(_archive);
        archive.CopyTo(_stream);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        File.Delete(_archive);
    }
}

public class ArchiveReader : IDisposable
{
    private readonly string _file = Path.GetTempFileName();

    public List<ArchiveEntry> Entries { get; } = [];

    public ArchiveReader(Stream stream, bool leaveOpen, object options, ArchiveConfig config)
    {
        try
        {
            using (var file = File.Create(_file))
            {
                stream.CopyTo(file);
            }
            var listing = new MemoryStream();
            SevenZipTool.Run(null, listing, ["l", "-slt", "-ba", _file]);
            string path = null;
            foreach (string line in Encoding.UTF8.GetString(listing.ToArray()).Split('\n'))
            {
                if (line.StartsWith("Path = "))
                {
                    path = line["Path = ".Length..];
                }
                else if (line.StartsWith("Attributes = "))
                {
                    Entries.Add(new ArchiveEntry(Entries.Count, path, line["Attributes = ".Length..].StartsWith('D')));
                }
            }
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Extract(IndexList indexes, Func<ArchiveEntry, Stream> getStream, ArchiveFlags flags)
    {
        foreach (int index in indexes)
        {
            SevenZipTool.Run(null, getStream(Entries[index]), ["e", "-so", "-spd", _file, "--", Entries[index].Path]);
        }
    }

    public void Dispose() => File.Delete(_file);
}

internal static class SevenZipTool
{
    /// <summary>Runs 7zz, copies its standard output into output and throws on a non-zero exit.</summary>
    public static void Run(string folder, Stream output, string[] arguments)
    {
        var start = new ProcessStartInfo("7zz", arguments)
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        process.StandardOutput.BaseStream.CopyTo(output);
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"7zz exited with {process.ExitCode}: {error.Result}");
        }
    }
}
