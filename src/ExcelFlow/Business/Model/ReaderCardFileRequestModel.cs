/*
 * Carries the uploaded sheet for the reader card import form.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Model;

public class ReaderCardFileRequestModel
{
    public IFormFile? File { get; set; }
}
