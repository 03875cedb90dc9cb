/*
 * Runs the archiver's jobs as a caller obtains it, through AddArchivers.
 */
using System.Text;
using Archivers.Implementations.SevenZip;
using Archivers.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Archivers.Tests;

public class SevenZipSimpleArchiverTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own provider, built
    /// from an empty configuration.
    /// </summary>
    private readonly ServiceProvider _services =
        new ServiceCollection().AddArchivers(new ConfigurationBuilder().Build()).BuildServiceProvider();

    /// <summary>
    /// The service is resolved again on every read of this property, which the last test relies on
    /// to obtain two separate resolutions.
    /// </summary>
    private ISevenZipArchiver Archiver => _services.GetRequiredService<ISevenZipArchiver>();

    [Fact]
    public async Task CompressThenExtractGivesBackTheFile()
    {
        byte[] content = Encoding.UTF8.GetBytes("some text to pack");

        var (name, archive) = await Archiver.CompressAsync("docs/a.tar.gz", content);
        var files = await Archiver.ExtractAsync(archive);

        // From "docs/a.tar.gz" only the final extension is replaced and the folder is kept, giving
        // "docs/a.tar.7z".
        Assert.Equal("docs/a.tar.7z", name);
        // The leading six bytes are compared with a fixed signature, so the test checks the output
        // format and not just the round trip.
        Assert.Equal(new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }, archive[..6]);
        var file = Assert.Single(files);
        Assert.Equal("docs/a.tar.gz", file.Name);
        Assert.Equal(content, file.File);
    }

    [Fact]
    public async Task ExtractReturnsFilesOnlyWithTheirPaths()
    {
        var files = await Archiver.ExtractAsync(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "nested.7z")));

        // The nested archive yields only file entries, each under its full path and in this order;
        // folder entries do not appear as results.
        Assert.Equal(["docs/a.txt", "docs/inner/b.txt"], files.Select(f => f.Name));
        Assert.Equal(["first file\n", "second file\n"], files.Select(f => Encoding.UTF8.GetString(f.File)));
    }

    [Fact]
    public async Task CancelledTokenMakesBothMethodsThrow()
    {
        // The token starts out already cancelled. ThrowsAnyAsync also accepts subclasses such as
        // TaskCanceledException. The single byte [1] is not a valid archive, so the extract check
        // passes only if cancellation is raised rather than a format error.
        var token = new CancellationToken(true);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Archiver.CompressAsync("a.txt", [1], token));
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Archiver.ExtractAsync([1], token));
    }

    [Fact]
    public void EachResolutionIsANewSevenZipSimpleArchiver()
    {
        // IsType requires the exact class, not a subclass. NotSame then shows that every
        // resolution creates a new instance.
        var first = Assert.IsType<SevenZipSimpleArchiver>(Archiver);

        Assert.NotSame(first, Archiver);
    }
}
