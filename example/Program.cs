/*
 * Example caller: compresses one file, or extracts an archive into a folder, through AddArchivers.
 */
using Archivers.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var archiver = new ServiceCollection().AddArchivers(new ConfigurationBuilder().Build())
    .BuildServiceProvider().GetRequiredService<ISevenZipArchiver>();

// This branch is taken only for exactly two arguments whose first is "compress"; any other count
// or verb falls through to the usage message.
if (args is ["compress", var file])
{
    // Only the bare file name goes to CompressAsync, so the returned archive name carries no
    // source folder and the archive is written relative to the current directory.
    var (name, archive) = await archiver.CompressAsync(Path.GetFileName(file), File.ReadAllBytes(file));
    File.WriteAllBytes(name, archive);
    Console.WriteLine($"{name} {archive.Length}");
}
else if (args is ["extract", var archivePath, var directory])
{
    foreach (var extracted in await archiver.ExtractAsync(File.ReadAllBytes(archivePath)))
    {
        string target = Path.Combine(directory, extracted.Name);
        // Entry names can hold folders, such as "docs/inner/b.txt", so the parent folders are
        // created before writing; this does nothing when they already exist.
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.WriteAllBytes(target, extracted.File);
        Console.WriteLine($"{extracted.Name} {extracted.File.Length}");
    }
}
else
{
    Console.Error.WriteLine("usage: compress FILE | extract ARCHIVE DIRECTORY");
    // A non-zero exit code marks bad arguments; both recognised commands end at the return of 0
    // below.
    return 1;
}
return 0;
