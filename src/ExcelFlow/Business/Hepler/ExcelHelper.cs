/*
 * Reads and writes the spreadsheets and Word documents that the report and import services use.
 * The writers build a whole workbook or document in memory and return a fresh stream at position
 * 0. WriteExcelTable and WriteWordTable both lay out a title, a header row and the data rows,
 * formatting values through FormatValue. ReadRows and WriteResultColumn skip missing and all-blank
 * rows by the same rule, so the n-th result given to WriteResultColumn lands on the row that
 * ReadRows returned n-th.
 */
using Microsoft.AspNetCore.Http;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using ICell = NPOI.SS.UserModel.ICell;

namespace GALREVAN.SLibrary.ExcelFlow.Business.Hepler;

/// <summary>What the reports share: file names, templates, uploads, and titled tables in xlsx and docx.</summary>
public static class ExcelHelper
{
    /// <summary>
    /// Millisecond timestamp text; two calls in the same millisecond give the same suffix.
    /// </summary>
    public static string CreateSuffixFileName() => DateTime.Now.ToString("yyyyMMddHHmmssfff");

    public static async Task<MemoryStream> GetFileTemplate(string folderPath, string fileName)
    {
        // Reads the whole template into memory, so the caller can change the copy without touching
        // the file; a missing file throws from File.ReadAllBytesAsync.
        var bytes = await File.ReadAllBytesAsync(Path.Combine(folderPath, fileName));
        return new MemoryStream(bytes);
    }

    /// <summary>Saves an uploaded file where a background job can read it later, and returns its path.</summary>
    public static async Task<string> CreateFileZip(IFormFile? file)
    {
        // ReadUpload throws first on a null or empty file, which is why file can be dereferenced
        // below.
        var bytes = await ReadUpload(file);
        var folder = Path.Combine(Path.GetTempPath(), "slibrary-uploads");
        Directory.CreateDirectory(folder);
        // A fresh GUID name keeps uploads from colliding, and the upload's own extension is kept.
        var path = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(file!.FileName));
        await File.WriteAllBytesAsync(path, bytes);
        return path;
    }

    /// <summary>The bytes of an upload; a missing or empty one is the caller's fault.</summary>
    public static async Task<byte[]> ReadUpload(IFormFile? file)
    {
        if (file == null || file.Length == 0) throw new ArgumentException("Chưa có tệp tải lên.");
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return stream.ToArray();
    }

    /// <summary>A sheet with the title in its first row, the headers in the second and the rows below.</summary>
    public static MemoryStream WriteExcelTable(string title, IList<string> headers, IEnumerable<IEnumerable<object?>> rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet("Sheet1");
        var bold = workbook.CreateFont();
        bold.IsBold = true;
        var boldStyle = workbook.CreateCellStyle();
        boldStyle.SetFont(bold);
        var titleCell = sheet.CreateRow(0).CreateCell(0);
        titleCell.SetCellValue(title);
        titleCell.CellStyle = boldStyle;
        // A merged region must span at least two cells, so a one-column table keeps its title in a
        // plain cell.
        if (headers.Count > 1)
        {
            sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, headers.Count - 1));
        }
        var headerRow = sheet.CreateRow(1);
        for (var i = 0; i < headers.Count; i++)
        {
            var cell = headerRow.CreateCell(i);
            cell.SetCellValue(headers[i]);
            cell.CellStyle = boldStyle;
        }
        var rowIndex = 2;
        // Each row is written cell by cell from column 0; a row with more values than headers
        // still writes them all, past the last header.
        foreach (var values in rows)
        {
            var row = sheet.CreateRow(rowIndex++);
            var column = 0;
            foreach (var value in values)
            {
                SetCellValue(row.CreateCell(column++), value);
            }
        }
        for (var i = 0; i < headers.Count; i++)
        {
            // Width is in 1/256 of a character, so each header column is 20 characters wide;
            // columns past the headers keep the default width.
            sheet.SetColumnWidth(i, 20 * 256);
        }
        return Save(workbook);
    }

    /// <summary>A Word document with the title as its first paragraph and the table below.</summary>
    public static MemoryStream WriteWordTable(string title, IList<string> headers, IEnumerable<IEnumerable<object?>> rows)
    {
        var document = new XWPFDocument();
        var titleRun = document.CreateParagraph().CreateRun();
        titleRun.IsBold = true;
        titleRun.SetText(title);
        // Materialised first because the table must be created with its final row count: one
        // header row plus one per data row.
        var rowList = rows.Select(r => r.ToList()).ToList();
        var table = document.CreateTable(rowList.Count + 1, headers.Count);
        for (var i = 0; i < headers.Count; i++)
        {
            table.GetRow(0).GetCell(i).SetText(headers[i]);
        }
        for (var r = 0; r < rowList.Count; r++)
        {
            // Values beyond the header count are dropped, and a short row leaves its last cells
            // empty.
            for (var c = 0; c < headers.Count && c < rowList[r].Count; c++)
            {
                table.GetRow(r + 1).GetCell(c).SetText(FormatValue(rowList[r][c]));
            }
        }
        var stream = new MemoryStream();
        document.Write(stream);
        // Copied into a new stream so the caller reads from position 0.
        return new MemoryStream(stream.ToArray());
    }

    /// <summary>The non-blank rows of an uploaded sheet below its header row, by sheet row number, each cell as text (dates as yyyy-MM-dd).</summary>
    public static List<(int Row, string[] Cells)> ReadRows(Stream stream, int headerRows = 1)
    {
        using var workbook = new XSSFWorkbook(stream);
        var sheet = workbook.GetSheetAt(0);
        var result = new List<(int, string[])>();
        // Starts right after the header rows; LastRowNum is the last row index, so the bound is
        // inclusive.
        for (var r = headerRows; r <= sheet.LastRowNum; r++)
        {
            var row = sheet.GetRow(r);
            // GetRow gives null for rows never written, and LastCellNum is one past the last cell
            // index, so a row with no cells has 0 or less.
            if (row == null || row.LastCellNum <= 0) continue;
            var cells = Enumerable.Range(0, row.LastCellNum).Select(c => CellText(row.GetCell(c))).ToArray();
            if (cells.All(string.IsNullOrWhiteSpace)) continue;
            // Stores the 1-based row number shown in Excel: with one header row, index 1 is
            // reported as row 2.
            result.Add((r + 1, cells));
        }
        return result;
    }

    /// <summary>The uploaded sheet with one more column that gives each data row's fault, or OK.</summary>
    public static MemoryStream WriteResultColumn(Stream stream, IList<string> results, string header = "Kết quả kiểm tra", int headerRows = 1)
    {
        var workbook = new XSSFWorkbook(stream);
        var sheet = workbook.GetSheetAt(0);
        // The result goes in the first free column of the header row; if that row does not exist,
        // column 0 is used and the row is created.
        var column = sheet.GetRow(headerRows - 1)?.LastCellNum ?? 0;
        (sheet.GetRow(headerRows - 1) ?? sheet.CreateRow(headerRows - 1)).CreateCell(column).SetCellValue(header);
        var index = 0;
        // Stops when the results run out, so any further data rows get no result cell.
        for (var r = headerRows; r <= sheet.LastRowNum && index < results.Count; r++)
        {
            var row = sheet.GetRow(r);
            // Same skip rule as ReadRows, which keeps each result aligned with the row it was
            // checked from.
            if (row == null || row.LastCellNum <= 0 ||
                Enumerable.Range(0, row.LastCellNum).All(c => string.IsNullOrWhiteSpace(CellText(row.GetCell(c))))) continue;
            row.CreateCell(column).SetCellValue(results[index++]);
        }
        return Save(workbook);
    }

    /// <summary>
    /// Midnight dates print without a time. Decimals and doubles keep at most two decimals, so
    /// 3.456 prints 3.46 and 2.50 prints 2.5.
    /// </summary>
    public static string FormatValue(object? value) => value switch
    {
        null => "",
        DateTime date => date.TimeOfDay == TimeSpan.Zero ? date.ToString("dd/MM/yyyy") : date.ToString("dd/MM/yyyy HH:mm"),
        decimal number => number.ToString("0.##"),
        double number => number.ToString("0.##"),
        _ => value.ToString() ?? ""
    };

    private static void SetCellValue(ICell cell, object? value)
    {
        switch (value)
        {
            // Numbers go in as numeric cells so the sheet can sum them; dates and everything else
            // become text through FormatValue.
            case int or long or decimal or double or float:
                cell.SetCellValue(Convert.ToDouble(value));
                break;
            default:
                cell.SetCellValue(FormatValue(value));
                break;
        }
    }

    private static string CellText(ICell? cell)
    {
        if (cell == null) return "";
        // A formula cell is read through its cached result type, so the stored value is returned
        // rather than the formula.
        var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
        return type switch
        {
            CellType.Numeric when DateUtil.IsCellDateFormatted(cell) => cell.DateCellValue?.ToString("yyyy-MM-dd") ?? "",
            CellType.Numeric => cell.NumericCellValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
            CellType.Boolean => cell.BooleanCellValue.ToString(),
            CellType.String => cell.StringCellValue.Trim(),
            _ => ""
        };
    }

    private static MemoryStream Save(IWorkbook workbook)
    {
        var stream = new MemoryStream();
        // The second argument leaves the stream open, which the copy below needs.
        workbook.Write(stream, true);
        return new MemoryStream(stream.ToArray());
    }
}
