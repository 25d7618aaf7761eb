/*
 * Reads a whole text file for callers of IFileHandler. When the path does not exist, it logs a
 * warning and returns an empty string instead of throwing.
 */
using System.IO;
using System.Net.Mail;
using Application.Interfaces;
using Application.Models;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Handlers;
public class FileHandler : IFileHandler
{
    private readonly ILogger<FileHandler> _logger;

    public FileHandler(ILogger<FileHandler> logger)
    {
        _logger = logger;
    }

    public string GetFileContent(string path)
    {
        string content = string.Empty;
        if (!File.Exists(path))
        {
            _logger.LogWarning("Can't find file at path '{path}'", path);
            return content;
        }
        return File.ReadAllText(path);
    }
}
