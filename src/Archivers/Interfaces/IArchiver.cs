/*
 * Declares async compress and extract; compression yields a file name paired with archive bytes.
 */
using Archivers.Data;


namespace Archivers.Interfaces;

public interface IArchiver
{
    Task<(string, byte[])>  CompressAsync(string fileName, byte[] content, CancellationToken token = new CancellationToken());
    Task<List<ExtractedFile>> ExtractAsync(byte[] archive, CancellationToken token = new CancellationToken());
}
