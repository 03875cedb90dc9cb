/*
 * Marks an archiver that writes and reads 7z archives; its members stand in IArchiver.
 */
namespace Archivers.Interfaces;

public interface ISevenZipArchiver : IArchiver
{
}
