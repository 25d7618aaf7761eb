/*
 * Reads a file's content as a string, given its path.
 */
namespace Application.Interfaces;

public interface IFileHandler
{
    public string GetFileContent(string path);
}
