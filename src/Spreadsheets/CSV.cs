using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Spreadsheets
{
    /// <summary>
    /// Reads a sheet exported as CSV: the first row names the columns, every later row is a
    /// record. Cells may be quoted, and a quoted cell may hold commas, line breaks and doubled
    /// quotes ("" for one "). Spaces around a cell are dropped, except inside quotes. Column names
    /// are matched without regard to case.
    /// </summary>
    public static class CSV
    {
        public class Record
        {
            readonly Dictionary<string, int> columns;
            readonly string[] cells;

            internal Record(Dictionary<string, int> columns, string[] cells)
            {
                this.columns = columns;
                this.cells = cells;
            }

            /// <summary>
            /// The cell text; a column the sheet does not have, or a short row, gives "".
            /// </summary>
            public string this[string column]
            {
                get
                {
                    if (column != null && columns.TryGetValue(column.Trim(), out int index) && index < cells.Length)
                    {
                        return cells[index];
                    }
                    return "";
                }
            }

            public bool IsEmpty(string column)
            {
                return string.IsNullOrWhiteSpace(this[column]);
            }

            public string GetString(string column)
            {
                return this[column];
            }

            /// <summary>
            /// An empty cell gives 0. A decimal is rounded and a trailing % is ignored, so "75%"
            /// reads 75.
            /// </summary>
            public int GetInt(string column)
            {
                string text = Number(column);
                if (text.Length == 0)
                {
                    return 0;
                }
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                {
                    return value;
                }
                return (int)Math.Round(ParseFloat(column, text), MidpointRounding.AwayFromZero);
            }

            /// <summary>
            /// An empty cell gives 0; the decimal separator is always ".".
            /// </summary>
            public float GetFloat(string column)
            {
                string text = Number(column);
                return text.Length == 0 ? 0f : ParseFloat(column, text);
            }

            /// <summary>
            /// True when the cell reads trueText, whatever its case.
            /// </summary>
            public bool GetBool(string column, string trueText)
            {
                return string.Equals(this[column], trueText?.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// An empty cell gives the enum's default. Names match without regard to case, and a
            /// name written with spaces, e.g. "Low Earth Orbit", also matches LowEarthOrbit or
            /// Low_Earth_Orbit. An unknown name throws.
            /// </summary>
            public TEnum GetEnum<TEnum>(string column) where TEnum : struct
            {
                return ParseEnum<TEnum>(column, this[column]);
            }

            /// <summary>
            /// The cell split into its entries: on commas and line breaks, each trimmed. An empty
            /// cell gives no entries (a blank dependency cell means none); empty entries between
            /// separators are kept.
            /// </summary>
            public IEnumerable<string> GetStrings(string column)
            {
                if (IsEmpty(column))
                {
                    return new string[0];
                }
                return this[column].Replace("\r\n", "\n").Split(',', '\n', '\r').Select(s => s.Trim()).ToArray();
            }

            public IEnumerable<TEnum> GetEnums<TEnum>(string column) where TEnum : struct
            {
                return GetStrings(column).Select(s => ParseEnum<TEnum>(column, s)).ToArray();
            }

            string Number(string column)
            {
                return this[column].TrimEnd('%').Trim();
            }

            static float ParseFloat(string column, string text)
            {
                if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    return value;
                }
                throw new FormatException($"Column '{column}': '{text}' is not a number");
            }

            static TEnum ParseEnum<TEnum>(string column, string text) where TEnum : struct
            {
                text = text.Trim();
                if (text.Length == 0)
                {
                    return default(TEnum);
                }
                if (Enum.TryParse(text, true, out TEnum value)
                    || Enum.TryParse(text.Replace(" ", ""), true, out value)
                    || Enum.TryParse(text.Replace(' ', '_'), true, out value))
                {
                    return value;
                }
                throw new ArgumentException($"Column '{column}': '{text}' is not a {typeof(TEnum).Name}");
            }
        }

        /// <summary>
        /// The records of the sheet, one per row after the header; rows with no text at all are
        /// skipped. Throws when a required column is missing from the header.
        /// </summary>
        public static IEnumerable<Record> RecordsFromCSV(string text, params string[] requiredColumns)
        {
            List<string[]> rows = Parse(text ?? "");
            if (rows.Count == 0)
            {
                if (requiredColumns.Length > 0)
                {
                    throw new FormatException($"CSV has no header row; required columns: {string.Join(", ", requiredColumns)}");
                }
                return new Record[0];
            }

            var columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string[] header = rows[0];
            for (int i = 0; i < header.Length; i++)
            {
                string name = header[i].Trim();
                if (name.Length > 0 && !columns.ContainsKey(name))
                {
                    columns[name] = i;
                }
            }

            string[] missing = requiredColumns.Where(c => !columns.ContainsKey(c.Trim())).ToArray();
            if (missing.Length > 0)
            {
                throw new FormatException($"CSV is missing required column(s): {string.Join(", ", missing)}");
            }

            return rows.Skip(1)
                .Where(row => row.Any(cell => cell.Length > 0))
                .Select(row => new Record(columns, row))
                .ToArray();
        }

        static List<string[]> Parse(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            // Length of the cell text that came from inside quotes; -1 for an unquoted cell.
            int quotedLength = -1;
            bool rowHasContent = false;

            // Unquoted cells are trimmed; a quoted cell keeps its spaces inside the quotes.
            void EndCell()
            {
                string value = quotedLength < 0
                    ? cell.ToString().Trim()
                    : cell.ToString(0, quotedLength) + cell.ToString(quotedLength, cell.Length - quotedLength).Trim();
                row.Add(value);
                cell.Clear();
                quotedLength = -1;
            }

            // A byte order mark left at the start would stick to the first column's name.
            int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            for (; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                            quotedLength = cell.Length;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                    continue;
                }

                switch (c)
                {
                    case '"':
                        if (quotedLength < 0 && cell.ToString().Trim().Length == 0)
                        {
                            cell.Clear();
                        }
                        quoted = true;
                        rowHasContent = true;
                        break;
                    case ',':
                        EndCell();
                        rowHasContent = true;
                        break;
                    case '\r':
                    case '\n':
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        {
                            i++;
                        }
                        EndCell();
                        rows.Add(row.ToArray());
                        row.Clear();
                        rowHasContent = false;
                        break;
                    default:
                        cell.Append(c);
                        rowHasContent = true;
                        break;
                }
            }

            if (rowHasContent || cell.Length > 0)
            {
                EndCell();
                rows.Add(row.ToArray());
            }
            return rows;
        }
    }
}
