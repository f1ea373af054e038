// Stand-in for the maker's metadata service: the form of a file upload.
using Microsoft.AspNetCore.Http;

namespace GALREVAN.Metadata.Models;

public class FileRequestModel
{
    public IFormFile? File { get; set; }
}
