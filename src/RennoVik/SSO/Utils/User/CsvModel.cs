/*
 * Reads a delimited text stream into a list of T. The stream is read whole and split into
 * non-empty lines. The header row at startRowOffset names the columns from startColumnOffset on,
 * and each header is mapped through map and matched to a property by name or display name. Every
 * later row, stopping endRowOffset lines before the end, yields one new T. Cells are converted to
 * the property type with defaults on failure, and they are split on the delimiter alone, with no
 * quote handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RennoVik.SSO.Utils.User
{
    /// <summary>
    /// One header column: Name is its trimmed text, MappedTo the name matched against properties
    /// (empty when map has no entry, which skips the column), and Index its position in each row.
    /// </summary>
    public class CsvMap
    {
        public string Name { get; set; }
        public string MappedTo { get; set; }
        public int Index { get; set; }
    }

    public static class CsvParser
    {
        public static List<T> CsvToList<T>(this Stream stream,
        Dictionary<string, string> map = null,
           int startRowOffset = 0,
           int startColumnOffset = 0,
           int endRowOffset = 0,
           char delimeter = ',') where T : new()
        {
            // Turns a spreadsheet serial day number into a date counted from 1900-01-01: 1 gives
            // 1900-01-01, and both 60 and 61 give 59 days later, 1900-03-01. Numbers below 1
            // throw, and the DateTime branch catches that.
            Func<double, DateTime> convertDateTime = (csvDate) =>
            {
                if (csvDate < 1)
                {
                    throw new ArgumentException("CSV dates cannot be smaller than 0.");
                }

                var day = new DateTime(1900, 1, 1);
                if (csvDate > 60) { csvDate = csvDate - 2; } else { csvDate = csvDate - 1; }
                return day.AddDays(csvDate);
            };

            IEnumerable<string> lines;
            // Disposing the reader also closes the caller's stream.
            using (StreamReader reader = new StreamReader(stream))
            {
                var csv = reader.ReadToEnd();
                // Splitting on both CR and LF with empty entries removed keeps CRLF from adding
                // blank rows, but real blank lines are dropped too, so the row offsets count only
                // non-empty lines.
                lines = csv.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // Only public properties are read. A DisplayAttribute supplies an alternate name
                // for matching, and one whose Name is empty or whitespace removes the property
                // from matching.
                var props = typeof(T).GetProperties().Select(prop =>
                {
                    var attr = (DisplayAttribute)prop.GetCustomAttributes(typeof(DisplayAttribute), false).FirstOrDefault();
                    return new
                    {
                        Name = prop.Name,
                        DisplayName = attr?.Name ?? prop.Name,
                        Order = attr?.GetOrder() != null ? attr.Order : 999,
                        PropertyInfo = prop,
                        PropertyType = prop.PropertyType,
                        HasDisplayName = attr != null
                    };
                }).Where(prop => !string.IsNullOrWhiteSpace(prop.DisplayName)).ToList();

                var items = new List<T>();
                var csvMaps = new List<CsvMap>();

                var firstRow = startRowOffset;

                // The header row fixes the column count; ElementAt throws when startRowOffset is
                // beyond the last line.
                var columnsInFirstRow = lines.ElementAt(firstRow).Split(delimeter).Length; // coloumn count
                var totalRowCount = lines.Count() - endRowOffset;

                for (int column = startColumnOffset; column < columnsInFirstRow; column++)
                {
                    var cell = (lines.ElementAt(firstRow).Split(delimeter)[column] ?? string.Empty).Trim();
                    // Blank headers get no CsvMap, so their columns are never read.
                    if (!string.IsNullOrWhiteSpace(cell ?? string.Empty))
                    {
                        csvMaps.Add(new CsvMap
                        {
                            Name = cell,
                            MappedTo = map == null || map.Count == 0 ? cell : map.ContainsKey(cell) ? map[cell] : string.Empty,
                            Index = column
                        });
                    }
                }
                for (int rowIndex = firstRow + 1; rowIndex < totalRowCount; rowIndex++)
                {
                    var rowItem = new T();
                    csvMaps.ForEach(column =>
                    {
                        // The row is split again for each column. A row with fewer cells than the
                        // highest mapped index throws IndexOutOfRangeException, which is not
                        // caught and ends the whole parse.
                        var rawValue = lines.ElementAt(rowIndex).Split(delimeter)[column.Index];
                        var cellValue = (rawValue ?? string.Empty).Trim();

                        // A property named exactly as the header wins; otherwise matching uses
                        // Contains and takes the first property found, so a header "Id" still
                        // matches "UserId" when no "Id" exists. Property names are tried before
                        // display names.
                        var prop = string.IsNullOrWhiteSpace(column.MappedTo) ? null : props.FirstOrDefault(p => p.Name.Trim() == column.MappedTo) ?? props.FirstOrDefault(p => p.Name.Trim().Contains(column.MappedTo));
                        // Display names are tried only after no property name matched, also by
                        // Contains.
                        if (prop == null && !string.IsNullOrWhiteSpace(column.MappedTo))
                        {
                            prop = props.FirstOrDefault(p => p.HasDisplayName ?
                            p.DisplayName.Trim().Contains(column.MappedTo) : false);
                        }


                        if (prop != null)
                        {
                            var propertyType = prop.PropertyType;
                            object objValue = null;
                            if (propertyType == typeof(int?) ||
                                propertyType == typeof(int))
                            {
                                // Numbers parse with the current culture; an unparsable or empty
                                // cell gives 0 rather than null, also for nullable properties.
                                objValue = !int.TryParse(cellValue, out var result)
                                    ? 0
                                    : result;
                            }
                            else if (propertyType == typeof(short?) ||
                                propertyType == typeof(short))
                            {
                                objValue = !short.TryParse(cellValue, out var result)
                                    ? (short)0
                                    : result;
                            }
                            else if (propertyType == typeof(long?) ||
                                propertyType == typeof(long))
                            {
                                objValue = !long.TryParse(cellValue, out var result)
                                    ? 0
                                    : result;
                            }
                            else if (propertyType == typeof(decimal?) ||
                                propertyType == typeof(decimal))
                            {
                                objValue = !decimal.TryParse(cellValue, out var result)
                                    ? 0
                                    : result;
                            }
                            else if (propertyType == typeof(double?) ||
                                propertyType == typeof(double))
                            {
                                objValue = !double.TryParse(cellValue, out var result)
                                    ? 0
                                    : result;
                            }
                            else if (propertyType == typeof(bool?) ||
                                propertyType == typeof(bool))
                            {
                                // Accepts only "True" or "False" text, case-insensitive; "1" or
                                // "yes" gives false.
                                objValue = !bool.TryParse(cellValue, out var result)
                                    ? false
                                    : result;
                            }
                            else if (propertyType == typeof(Guid?) ||
                                propertyType == typeof(Guid))
                            {
                                objValue = !Guid.TryParse(cellValue, out var result)
                                    ? new Guid()
                                    : result;
                            }
                            else if (propertyType == typeof(DateTime?) ||
                                propertyType == typeof(DateTime))
                            {
                                try
                                {
                                    // Uses the untrimmed cell: text that parses as a date is taken
                                    // as is, and otherwise the cell is read as a serial day number
                                    // through convertDateTime.
                                    objValue = DateTime.TryParse(rawValue, out var val) ? val: convertDateTime(double.Parse(rawValue));
                                }
                                catch
                                {
                                    // Only a non-nullable DateTime falls back to MinValue; a
                                    // nullable one stays null.
                                    if (propertyType == typeof(DateTime))
                                    {
                                        objValue = DateTime.MinValue;
                                    }
                                }
                            }
                            else if (propertyType.IsEnum)
                            {
                                try
                                {
                                    // Enums are read from their numeric value only; a name such as
                                    // "Active" fails int.Parse and gives the value 0.
                                    objValue = Enum.ToObject(propertyType, int.Parse(cellValue));
                                }
                                catch
                                {
                                    objValue = Enum.ToObject(propertyType, 0);
                                }
                                
                            }
                            else if (propertyType == typeof(string))
                            {
                                objValue = cellValue;
                            }
                            else
                            {
                                try
                                {
                                    // Any other type goes through Convert.ChangeType on the
                                    // untrimmed cell; if that fails, the trimmed string is tried
                                    // instead.
                                    objValue = Convert.ChangeType(rawValue, propertyType);
                                }
                                catch
                                {
                                    objValue = cellValue;
                                }
                            }

                            try
                            {
                                // A SetValue that rejects the value is swallowed, so the property
                                // keeps its default and the row is still added.
                                prop.PropertyInfo.SetValue(rowItem, objValue);
                            }
                            catch (Exception)
                            {
                                
                            }
                        }
                    });
                    // Every data row adds one item, even when no column matched a property.
                    items.Add(rowItem);
                }
                return items;
            }
        }
    }
}
