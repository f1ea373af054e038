/*
 * Parses MARC records into MarcRecord and MarcField objects from two formats. ISO 2709 bytes are
 * read by the leader's record length and base address, then by 12-byte directory entries that give
 * each field's tag, length and offset. MRK text is read line by line as "=TAG" followed by the
 * field text. Both formats go through ParseField, which keeps control fields as plain data and
 * splits data fields into indicators and subfields. Both readers throw ArgumentException when no
 * record is found.
 */
using System.Text;

namespace GALREVAN.SLibrary.ExtendBusiness.ImportExport.Marc;

public class MarcField
{
    public string Tag { get; set; } = "";
    /// <summary>
    /// Two indicator characters, blank by default.
    /// </summary>
    public string Indicators { get; set; } = "  ";
    /// <summary>The text of a control field (001-009); null for a data field.</summary>
    public string? Data { get; set; }
    public List<KeyValuePair<char, string>> Subfields { get; set; } = new();
}

public class MarcRecord
{
    public string Leader { get; set; } = "";
    public List<MarcField> Fields { get; set; } = new();

    /// <summary>
    /// Returns every subfield with this code from every field with this tag, in field order. No
    /// match gives an empty sequence.
    /// </summary>
    public IEnumerable<string> Values(string tag, char code) =>
        Fields.Where(f => f.Tag == tag).SelectMany(f => f.Subfields).Where(s => s.Key == code).Select(s => s.Value);
}

/// <summary>Reads MARC records from ISO 2709 bytes and from MRK text.</summary>
public static class MarcReader
{
    /// <summary>
    /// 0x1E ends each field and the directory, and 0x1D ends a record.
    /// </summary>
    private const byte FieldTerminator = 0x1E, RecordTerminator = 0x1D;
    private const char SubfieldDelimiter = '\x1F';

    public static List<MarcRecord> ReadIso2709(byte[] data, int limit = int.MaxValue)
    {
        var records = new List<MarcRecord>();
        var pos = 0;
        // The record number in the message is the record being read, which is one past those
        // already parsed.
        ArgumentException Bad(string why) => new($"The file is not a valid ISO 2709 MARC file: record {records.Count + 1} {why}.");
        // Reads an ASCII decimal number. Running past the data, non-digit text or a negative value
        // throws.
        int Number(int at, int length) =>
            at + length <= data.Length && int.TryParse(Encoding.ASCII.GetString(data, at, length), out var n) && n >= 0 ? n : throw Bad("has a bad number in its leader or directory");
        while (pos < data.Length && records.Count < limit)
        {
            // CR or LF bytes between records are skipped.
            if (data[pos] is (byte)'\r' or (byte)'\n')
            {
                pos++;
                continue;
            }
            // The leader holds the record length at offsets 0-4 and the base address of the data
            // at 12-16.
            var length = Number(pos, 5);
            var baseAddress = Number(pos + 12, 5);
            // 25 is the smallest size: a 24-byte leader plus a terminator.
            if (length < 25 || baseAddress < 25 || baseAddress > length || pos + length > data.Length)
            {
                throw Bad("is truncated or its length is wrong");
            }
            if (data[pos + length - 1] != RecordTerminator || data[pos + baseAddress - 1] != FieldTerminator)
            {
                throw Bad("lacks its terminators");
            }
            var record = new MarcRecord { Leader = Encoding.ASCII.GetString(data, pos, 24) };
            // The condition stops before the directory's closing 0x1E. With base address 49,
            // entries at 24 and 36 are read (36+12=48<49), and the loop stops at 48.
            for (var entry = pos + 24; entry + 12 < pos + baseAddress; entry += 12)
            {
                var tag = Encoding.ASCII.GetString(data, entry, 3);
                var fieldLength = Number(entry + 3, 4);
                // Field offsets are relative to the base address.
                var start = pos + baseAddress + Number(entry + 7, 5);
                // A field has to end before the record terminator.
                if (start + fieldLength > pos + length - 1)
                {
                    throw Bad($"has field {tag} outside the record");
                }
                // The field's length includes its own 0x1E, which is trimmed off. Bytes are
                // decoded as UTF-8 whatever the leader says.
                record.Fields.Add(ParseField(tag, Encoding.UTF8.GetString(data, start, fieldLength).TrimEnd((char)FieldTerminator), SubfieldDelimiter));
            }
            records.Add(record);
            // Jumps straight to the next record by its declared length.
            pos += length;
        }
        return records.Count > 0 ? records : throw new ArgumentException("The file holds no MARC record.");
    }

    /// <summary>MRK text: =LDR  ..., =001  ..., =245  10$aTitle$cAuthor; a backslash is a blank; a blank line ends a record.</summary>
    public static List<MarcRecord> ReadMrk(IEnumerable<string> lines)
    {
        var records = new List<MarcRecord>();
        MarcRecord? current = null;
        foreach (var line in lines)
        {
            // Lines that are too short or do not start with '=' are ignored. A blank one also
            // closes the current record, so the next tag starts a new record.
            if (line.Length < 4 || line[0] != '=')
            {
                if (string.IsNullOrWhiteSpace(line)) current = null;
                continue;
            }
            var tag = line.Substring(1, 3);
            // The text starts after "=TAG" and two separator characters.
            var text = line.Length > 6 ? line[6..] : "";
            // A new record starts when none is open, or when LDR appears after fields have already
            // been read.
            if (current == null || tag == "LDR" && current.Fields.Count > 0)
            {
                records.Add(current = new MarcRecord());
            }
            if (tag == "LDR" || IsControl(tag))
            {
                // In the leader and control fields every backslash becomes a blank.
                text = text.Replace('\\', ' ');
            }
            else if (text.Length >= 2)
            {
                // In data fields only the two indicator characters are converted. Backslashes
                // inside subfield text are kept.
                text = text[..2].Replace('\\', ' ') + text[2..];
            }
            if (tag == "LDR") current.Leader = text;
            else current.Fields.Add(ParseField(tag, text, '$'));
        }
        return records.Count > 0 ? records : throw new ArgumentException("The file holds no MARC record.");
    }

    /// <summary>
    /// True for all-digit tags below "010", that is 000-009. "LDR" has letters, so it is not a
    /// control tag.
    /// </summary>
    private static bool IsControl(string tag) => string.CompareOrdinal(tag, "010") < 0 && tag.All(char.IsDigit);

    private static MarcField ParseField(string tag, string text, char delimiter)
    {
        if (IsControl(tag))
        {
            return new MarcField { Tag = tag, Data = text };
        }
        // The text before the first delimiter holds the indicators, padded or cut to two
        // characters. Each later part gives a code (its first character) and a value (the rest).
        // Empty parts are dropped.
        var parts = text.Split(delimiter);
        return new MarcField
        {
            Tag = tag,
            Indicators = parts[0].PadRight(2)[..2],
            Subfields = parts.Skip(1).Where(p => p.Length > 0).Select(p => KeyValuePair.Create(p[0], p[1..])).ToList()
        };
    }
}
