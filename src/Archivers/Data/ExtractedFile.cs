/*
 * Holds one extracted entry: its archive path and uncompressed bytes.
 */
namespace Archivers.Data;

public class ExtractedFile
{
    public string Name { get; set; }
    public byte[] File { get; set; }
}
