/*
 * Converts a binary data sampler file into an Excel workbook or a CSV text file. Convert reads the
 * file once through getDataSamplerFileInfo. That method takes a description, an output string and
 * an XML feed list from a fixed header, and returns them with the raw bytes in a
 * DataSamplerFileInfo. The chosen writer then walks the fixed-size records that follow the XML.
 * Both writers decode each record the same way: an 8-byte date-time, a 4-byte interval counter, a
 * 1-byte triggered flag, then one value per feed, sized and typed by getSizeByType and
 * getValueByType. The csvDelimiter field is set on every Convert call and only the CSV writer
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using Syncfusion.XlsIO;

namespace Evteria.DataSampler.Converter
{
    /// <summary>
    /// Keeps no state between calls except csvDelimiter, which Convert overwrites before any writer
    /// runs, so one instance can convert several files in turn.
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Separator placed between CSV fields; Convert replaces this comma default on each call.
        /// </summary>
        string csvDelimiter = ",";

        /// <summary>
        /// A Format value other than XLSX or CSV still parses the input but writes nothing.
        /// Exceptions from reading, XML parsing or saving reach the caller.
        /// </summary>
        public void Convert(String dataSamplerFileName, String outputFilename, Format outputFormat)
        {

            //Get the current culture
            csvDelimiter = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

            //Get the DataSampler Information from the file
            DataSamplerFileInfo dataSamplerFileInfo = getDataSamplerFileInfo(dataSamplerFileName);

            switch (outputFormat)
            {
                case Format.XLSX:
                    {
                        saveDataSamplerToExcel(dataSamplerFileInfo, outputFilename);
                        break;
                    }
                case Format.CSV:
                    {
                        saveDataSamplerToCsv(dataSamplerFileInfo, outputFilename);
                        break;
                    }
            }
        }

        /// <summary>
        /// Header layout read here: a 16-bit length of the XML block at byte 24, a 256-byte UTF-32
        /// description at byte 26, a 256-byte UTF-32 output string at byte 282, and the XML feed
        /// list from byte 640. An empty file skips parsing and yields no feeds, an XML size of 0
        /// and an empty name.
        /// </summary>
        private DataSamplerFileInfo getDataSamplerFileInfo(String dataSamplerFileName)
        {
            //In this list will be stored all Feed information as follows: Feed Type, Feed Name and related size (how many bytes) respectively
            List<Tuple<String, String, uint>> feedsMetaData = new List<Tuple<String, String, uint>>();

            int xmlSizeOffset = 24;
            int xmlFileByteSize = 0;
            int byteOffset = 640;
            string dataSamplerName = string.Empty;
            string description = string.Empty;
            string output = string.Empty;

            // The whole file stays in memory, and the writers later index into this same array
            // with absolute offsets.
            byte[] bytes = File.ReadAllBytes(dataSamplerFileName);

            if ((bytes != null) && (bytes.Length > 0))
            {
                byte[] textData = new byte[256];
                byte[] xmlSizeData = new byte[2];

                Array.Copy(bytes, xmlSizeOffset, xmlSizeData, 0, 2);
                // BitConverter uses the machine's byte order, so on a little-endian host bytes
                // 0xF4 0x01 give 500.
                xmlFileByteSize = BitConverter.ToUInt16(xmlSizeData, 0);

                Array.Copy(bytes, xmlSizeOffset + 2, textData, 0, 256);
                // 256 bytes of UTF-32 hold 64 characters; trimNulls then drops the zero padding
                // after the text.
                description = trimNulls(Encoding.UTF32.GetString(textData));

                Array.Copy(bytes, xmlSizeOffset + 2 + 256, textData, 0, 256);
                output = trimNulls(Encoding.UTF32.GetString(textData));

                // The stream covers only the declared XML length from byte 640, and StreamReader
                // decodes it with its default UTF-8 encoding.
                using (MemoryStream ms = new MemoryStream(bytes, byteOffset, xmlFileByteSize))
                {
                    using (StreamReader reader = new StreamReader(ms))
                    {
                        ms.Seek(0, SeekOrigin.Begin);
                        string feedMetaData = reader.ReadToEnd();
                        XmlDocument doc = new XmlDocument();
                        // The document is cut at the first "</Feeds>" and the tag is added back,
                        // so trailing bytes never reach the XML parser. If the tag is missing,
                        // xmlParts[1] does not exist and the call throws.
                        string[] xmlParts = feedMetaData.Split(new string[] { "</Feeds>" }, StringSplitOptions.None);
                        doc.LoadXml(new StringBuilder(xmlParts[0]).Append("</Feeds>").ToString());
                        // Shrinks the size by the characters left after the closing tag, so
                        // records are read from just after '</Feeds>'. A declared size of 500 with
                        // 20 trailing characters gives 480, and records then start at 640 + 480 =
                        // 1120.
                        xmlFileByteSize = xmlFileByteSize - xmlParts[1].Length;
                        // Because the text now ends at '</Feeds>', the document's last child is
                        // that root element. A missing Name attribute gives an empty name.
                        dataSamplerName = doc.LastChild.Attributes["Name"]?.Value ?? string.Empty;
                        XmlNodeList feedNodes = doc.LastChild.ChildNodes;
                        foreach (XmlNode item in feedNodes)
                        {
                            // Feed attributes are taken by position: the first is the type code,
                            // the second the display name. An unknown type code gets size 0, so it
                            // uses no record bytes.
                            feedsMetaData.Add(new Tuple<string, string, uint>((item.Attributes[0].Value), (item.Attributes[1].Value), getSizeByType(item.Attributes[0].Value)));
                        }
                    }
                }
            }

            // Comments always has two entries, description then output, and the CSV writer prints
            // them as separate lines.
            return new DataSamplerFileInfo(feedsMetaData, xmlFileByteSize, bytes, dataSamplerName, new String[] { description, output });
        }

        private void saveDataSamplerToExcel(DataSamplerFileInfo dataSamplerFileInfo, String outputFilename)
        {
            //Empty Workbook
            using ExcelEngine excelEngine = new ExcelEngine();
            IWorkbook workbook = excelEngine.Excel.Workbooks.Create(1);
            workbook.Version = ExcelVersion.Excel2007;

            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Name = "Data Sheet";
            int columnCounter = 1;
            int intervalStartNameCell = 0;
            int subIntervalStartNameCell = 0;

            // Headers go at columnCounter + 1, so with the counter starting at 1 the first title
            // lands in B and A1 stays empty above the record numbers.
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Date";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Time";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Milliseconds";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Day of week";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Interval Time ms";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            // Keeps the zero-based index of the interval column (5, column F) for the total and
            // average written after the loop.
            intervalStartNameCell = columnCounter;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Sub Interval Time ms";
            sheet.Columns[columnCounter - 1].ColumnWidth = 30.5;
            // Index 6, column G, kept for the sub-interval total.
            subIntervalStartNameCell = columnCounter;
            columnCounter++;
            sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = "Triggered";
            sheet.Columns[columnCounter - 1].ColumnWidth = 19;
            columnCounter++;

            sheet.Columns[1].CellStyle.NumberFormat = "0";
            sheet.Columns[2].CellStyle.NumberFormat = "0.0000";
            sheet.Columns[3].CellStyle.NumberFormat = "0";

            sheet.Rows[0].CellStyle.Font.Bold = true;
            sheet.Rows[0].CellStyle.Font.FontName = "Arial";
            sheet.Rows[0].CellStyle.Font.Size = 12.5;

            foreach (Tuple<String, String, uint> feedMetaData in dataSamplerFileInfo.FeedsMetaData)
            {
                sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{1}"].Value = feedMetaData.Item2 + " Value";
                sheet.Range[$"{getExcelColumnName(columnCounter)}{1}"].CellStyle.Font.Bold = true;
                sheet.Range[$"{getExcelColumnName(columnCounter)}{1}"].CellStyle.Font.FontName = "Arial";
                sheet.Range[$"{getExcelColumnName(columnCounter)}{1}"].CellStyle.Font.Size = 12.5;
                sheet.Columns[columnCounter - 1].ColumnWidth = 19;
                columnCounter++;
            }

            int rowCounter = 2;

            // Date-time sampled data (8 bytes)
            int dtSamle = 8;

            // Interval numeric sample (4 bytes)
            int interSample = 4;

            // New Sample triggered flag byte 
            int newSampleFlag = 1;

            // Records start right after the XML, and each one advances by 13 bytes plus the sum of
            // the feed sizes. A last record that is cut short is not read.
            int byteOffSetCounter = 640 + dataSamplerFileInfo.XmlFileByteSize;

            // The feed size sum is recomputed for each record; with feeds 'f' and 'i' it is 6, so
            // each record needs 19 bytes.
            while (byteOffSetCounter + dtSamle + interSample + newSampleFlag + dataSamplerFileInfo.FeedsMetaData.Sum(feedMetaData => feedMetaData.Item3) <= dataSamplerFileInfo.Data.Length)
            {
                uint feedValueOffSetCounter = 0;
                columnCounter = 0;

                // Record numbers start at 1 because data begins on sheet row 2.
                sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = (rowCounter-1).ToString();
                columnCounter++;

                byte[] dtArr = new byte[dtSamle];
                byte[] interArr = new byte[interSample];

                Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter, dtArr, 0, dtSamle);
                Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter + dtSamle, interArr, 0, interSample);

                // A date field of eight zero bytes marks an empty record, and every field of that
                // row is written as 0.
                ulong h64 = BitConverter.ToUInt64(dtArr, 0);
                bool isNA = false;
                if (h64 == 0)
                {
                    isNA = true;
                }

                if (isNA)
                {
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = h64.ToString();
                    columnCounter++;
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = h64.ToString();
                    columnCounter++;
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = h64.ToString();
                    columnCounter++;
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = h64.ToString();
                }
                else
                {
                    int SecondsPerDay = 86400;
                    // Byte 7 is years after 2000, byte 6 the month, 5 the day, 3 the hour, 2 the
                    // minute, 1 the second, and byte 0 times 10 the milliseconds (25 gives 250).
                    // Byte 4 is not used here and is written as the day of week. Out-of-range
                    // bytes make the DateTime constructor throw.
                    DateTime dt = getDateTime(2000 + dtArr[7], dtArr[6], dtArr[5], dtArr[3], dtArr[2], dtArr[1], dtArr[0] * 10);

                    // Spreadsheet serial day: days since 1900-01-01 plus 2, so 2000-01-01 gives
                    // 36524 + 2 = 36526, the serial spreadsheets show as that date.
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = (((dt.Date - new DateTime(1900, 1, 1).Date).TotalSeconds) / SecondsPerDay + 2).ToString();
                    columnCounter++;
                    // Time of day as a fraction of a day, without milliseconds; 12:00:00 gives
                    // 43200 / 86400 = 0.5.
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = ((dt.Hour * 3600 + dt.Minute * 60 + dt.Second) / (double)SecondsPerDay).ToString();
                    columnCounter++;
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = (dtArr[0] * 10).ToString();//Milliseconds
                    columnCounter++;
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = dtArr[4].ToString();//Day of Week
                }
                // Both branches share this increment, so the interval always lands in column F,
                // whether the record is empty or not.
                columnCounter++;

                sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = isNA ? "0" : BitConverter.ToUInt32(interArr, 0).ToString();
                columnCounter++;

                if (rowCounter > 2)
                {
                    // Subtracts the previous row's interval cell from this row's, reading both
                    // back from the sheet. The first data row (row 2) is left blank. An empty
                    // record writes 0, which the next row then subtracts.
                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = isNA ? "0" : (System.Convert.ToUInt32(sheet.Range[$"{getExcelColumnName(columnCounter)}{rowCounter}"].Value) - System.Convert.ToUInt32(sheet.Range[$"{getExcelColumnName(columnCounter)}{rowCounter - 1}"].Value)).ToString();
                }
                columnCounter++;

                // The triggered flag is the byte right after the interval counter.
                sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = isNA ? "0" : dataSamplerFileInfo.Data[byteOffSetCounter + dtSamle + interSample].ToString();
                columnCounter++;
                foreach (Tuple<String, String, uint> feedMetaData in dataSamplerFileInfo.FeedsMetaData)
                {
                    //Extract the value
                    byte[] valueData = new byte[feedMetaData.Item3];
                    // Feed values follow the flag in XML order, and feedValueOffSetCounter adds
                    // each feed's size; with feeds 'f' then 'i', the second starts 4 bytes after
                    // the first.
                    Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter + dtSamle + interSample + newSampleFlag + feedValueOffSetCounter, valueData, 0, feedMetaData.Item3);

                    sheet.Range[$"{getExcelColumnName(columnCounter + 1)}{rowCounter}"].Value = isNA ? "0" : getValueByType(feedMetaData.Item1, valueData).ToString();
                    columnCounter++;
                    feedValueOffSetCounter = feedValueOffSetCounter + feedMetaData.Item3;
                }

                // Advances by exactly the bytes read: 13 fixed bytes plus the feed sizes.
                byteOffSetCounter = byteOffSetCounter + (int)feedValueOffSetCounter + dtSamle + interSample + newSampleFlag;
                rowCounter++;
            }

            // Add totals (For Intervals)
            uint totalInterval = 0;
            // The total is the last interval counter minus the first, not a sum. An empty cell, or
            // the header row when there are no records, is treated as 0.
            uint lastInterval = rowCounter == 2 || sheet.Rows[rowCounter - 2].Cells[intervalStartNameCell].Value == String.Empty ? 0 : System.Convert.ToUInt32(sheet.Rows[rowCounter - 2].Cells[intervalStartNameCell].Value);
            // Rows and Cells are zero-based here, so Rows[1] is sheet row 2 (the first record) and
            // Rows[rowCounter - 2] is the last record's row.
            uint firstInterval = sheet.Rows[1].Cells[intervalStartNameCell].Value == String.Empty ? 0 : System.Convert.ToUInt32(sheet.Rows[1].Cells[intervalStartNameCell].Value);
            totalInterval = lastInterval - firstInterval;

            // The total goes in the row just below the last record, in the interval column.
            sheet.Range[$"{getExcelColumnName(intervalStartNameCell + 1)}{rowCounter}"].Value = totalInterval.ToString();

            sheet.Range[$"{getExcelColumnName(intervalStartNameCell + 1)}{rowCounter}"].CellStyle.Font.Bold = true;
            sheet.Range[$"{getExcelColumnName(intervalStartNameCell + 1)}{rowCounter}"].CellStyle.Font.FontName = "Arial";
            sheet.Range[$"{getExcelColumnName(intervalStartNameCell + 1)}{rowCounter}"].CellStyle.Font.Size = 12.5;

            // Add totals (For Subintervals)
            uint totalSubInterval = 0;

            // Reads sub-interval cells from row 2 down to the totals row. Blank cells and cells
            // that are not whole numbers, such as the first record's, parse as 0.
            for (int rt = 1; rt < rowCounter; rt++)
            {
                uint subInterval = 0;
                uint.TryParse(sheet.Range[$"{getExcelColumnName(subIntervalStartNameCell + 1)}{rt + 1}"].Value, out subInterval);
                totalSubInterval = totalSubInterval + subInterval;
            }

            sheet.Rows[rowCounter - 1].Cells[subIntervalStartNameCell].CellStyle.Font.Bold = true;
            sheet.Rows[rowCounter - 1].Cells[subIntervalStartNameCell].CellStyle.Font.FontName = "Arial";
            sheet.Rows[rowCounter - 1].Cells[subIntervalStartNameCell].CellStyle.Font.Size = 12.5;
            sheet.Range[$"{getExcelColumnName(subIntervalStartNameCell + 1)}{rowCounter}"].Value = totalSubInterval.ToString();

            rowCounter++;

            //Add average (For Intervals)
            int numCount = rowCounter - 3;

            if (numCount < 0)
            {
                numCount = 1;
            }

            // The average row sits one below the totals row and divides the first-to-last interval
            // span by the record count.
            sheet.Range[$"{getExcelColumnName(intervalStartNameCell + 1)}{rowCounter}"].Value = ((float)(totalInterval) / (numCount)).ToString();

            sheet.Rows[rowCounter - 1].Cells[intervalStartNameCell].CellStyle.Font.Bold = true;
            sheet.Rows[rowCounter - 1].Cells[intervalStartNameCell].CellStyle.Font.FontName = "Arial";
            sheet.Rows[rowCounter - 1].Cells[intervalStartNameCell].CellStyle.Font.Size = 12.5;

            // Saves in the Excel 2007 workbook version set at the top.
            workbook.SaveAs(outputFilename);
        }

        /// <summary>
        /// Writes the name line, the description and output lines, a title row, then one row per
        /// record, each joined with csvDelimiter. Unlike the workbook there is no record-number
        /// column and no totals, and feed titles have no ' Value' suffix.
        /// </summary>
        private void saveDataSamplerToCsv(DataSamplerFileInfo dataSamplerFileInfo, String outputFilename)
        {
            StringBuilder csv = new StringBuilder();

            csv.AppendLine(dataSamplerFileInfo.DataSamplerName);

            foreach (var comments in dataSamplerFileInfo.Comments)
            {
                csv.AppendLine(comments);
            }

            List<string> tempFieldTitles = new List<string>();
            tempFieldTitles.Add("Date");
            tempFieldTitles.Add("Time");
            tempFieldTitles.Add("Milliseconds");
            tempFieldTitles.Add("Day of week");
            tempFieldTitles.Add("Interval Time ms");
            tempFieldTitles.Add("Sub Interval Time ms");
            tempFieldTitles.Add("Triggered");

            foreach (var feedMetaData in dataSamplerFileInfo.FeedsMetaData)
            {
                tempFieldTitles.Add(feedMetaData.Item2);
            }

            csv.AppendLine(string.Join(csvDelimiter, tempFieldTitles));

            int dtSamle = 8;
            int interSample = 4;
            int newSampleFlag = 1;
            int byteOffset = 640;

            // Records start where the workbook writer starts them: byte 640 plus the adjusted XML
            // size.
            int byteOffSetCounter = byteOffset + dataSamplerFileInfo.XmlFileByteSize;
            int numCount = 0;
            uint previousInterval = 0;

            while (byteOffSetCounter + dtSamle + interSample + newSampleFlag + dataSamplerFileInfo.FeedsMetaData.Sum(feedMetaData => feedMetaData.Item3) <= dataSamplerFileInfo.Data.Length)
            {
                numCount++;
                List<String> row = new List<String>();
                uint feedValueOffSetCounter = 0;

                byte[] dtArr = new byte[dtSamle];
                byte[] interArr = new byte[interSample];

                Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter, dtArr, 0, dtSamle);
                Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter + dtSamle, interArr, 0, interSample);

                ulong h64 = BitConverter.ToUInt64(dtArr, 0);
                bool isNA = false;
                if (h64 == 0)
                {
                    isNA = true;
                }

                if (isNA)
                {
                    row.Add(h64.ToString());
                    row.Add(h64.ToString());
                    row.Add(h64.ToString());
                    row.Add(h64.ToString());
                }
                else
                {
                    int SecondsPerDay = 86400;
                    DateTime dt = getDateTime(2000 + dtArr[7], dtArr[6], dtArr[5], dtArr[3], dtArr[2], dtArr[1], dtArr[0] * 10);

                    // Numbers are formatted with the current culture, so decimals such as the time
                    // fraction use that culture's decimal separator.
                    row.Add((((dt.Date - new DateTime(1900, 1, 1).Date).TotalSeconds) / SecondsPerDay + 2).ToString());
                    row.Add(((dt.Hour * 3600 + dt.Minute * 60 + dt.Second) / (double)SecondsPerDay).ToString());
                    row.Add((dtArr[0] * 10).ToString());
                    row.Add(dtArr[4].ToString());
                }

                row.Add(isNA ? "0" : BitConverter.ToUInt32(interArr, 0).ToString());

                // The first record gets a sub-interval of 0. previousInterval is updated even for
                // empty records, so the next difference is taken against that record's raw counter.
                if (numCount > 1)
                {
                    row.Add(isNA ? "0" : (BitConverter.ToUInt32(interArr, 0) - previousInterval).ToString());
                }
                else
                {
                    row.Add("0");
                }

                previousInterval = BitConverter.ToUInt32(interArr, 0);
                // Same flag byte as the workbook: the one after the interval counter.
                row.Add(isNA ? "0" : dataSamplerFileInfo.Data[byteOffSetCounter + dtSamle + interSample].ToString());

                foreach (Tuple<String, String, uint> feedMetaData in dataSamplerFileInfo.FeedsMetaData)
                {
                    byte[] valueData = new byte[feedMetaData.Item3];
                    Array.Copy(dataSamplerFileInfo.Data, byteOffSetCounter + dtSamle + interSample + newSampleFlag + feedValueOffSetCounter, valueData, 0, feedMetaData.Item3);

                    row.Add(isNA ? "0" : getValueByType(feedMetaData.Item1, valueData).ToString());
                    feedValueOffSetCounter = feedValueOffSetCounter + feedMetaData.Item3;
                }

                // Moves past the 13 fixed bytes and all feed bytes of this record.
                byteOffSetCounter = byteOffSetCounter + (int)feedValueOffSetCounter + dtSamle + interSample + newSampleFlag;

                csv.AppendLine(string.Join(csvDelimiter, row));
            }

            // The text is built in memory and written in one call; Encoding.UTF8 puts a byte order
            // mark first and any existing file is replaced.
            File.WriteAllText(outputFilename, csv.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Maps a feed type code to its byte width in each record. It must agree with
        /// getValueByType, which reads that many bytes. Unknown codes give 0.
        /// </summary>
        private uint getSizeByType(string type)
        {
            switch (type)
            {
                case "i8":
                    return 1;

                case "B":
                    return 1;

                case "i":
                    return 2;

                case "u":
                    return 2;

                case "U":
                    return 4;

                case "I":
                    return 4;

                case "f":
                    return 4;

                case "r":
                    return 4;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when any part is out of range, such as a month byte
        /// of 0 or 13.
        /// </summary>
        private DateTime getDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            return new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        /// <summary>
        /// Decodes a feed value from the bytes sized by getSizeByType. 'f' and 'r' both read a
        /// single-precision float and 'i8' a signed byte. Unknown codes give an empty string, which
        /// the writers output as an empty field.
        /// </summary>
        private object getValueByType(string type, byte[] valueData)
        {
            switch (type)
            {
                case "i8":
                    {
                        return (sbyte)valueData[0];
                    }

                case "B":
                    {
                        return valueData[0];
                    }

                case "i":
                    {
                        return BitConverter.ToInt16(valueData, 0);
                    }

                case "u":
                    {
                        return BitConverter.ToUInt16(valueData, 0);
                    }

                case "U":
                    {
                        return BitConverter.ToUInt32(valueData, 0);
                    }

                case "I":
                    {
                        return BitConverter.ToInt32(valueData, 0);
                    }

                case "f":
                    {
                        return BitConverter.ToSingle(valueData, 0);
                    }

                case "r":
                    {
                        return BitConverter.ToSingle(valueData, 0);
                    }

                default:
                    return "";
            }
        }

        /// <summary>
        /// Turns a one-based column number into letters in bijective base 26: 1 gives A and 26
        /// gives Z. For 27, modulo 0 gives 'A' and leaves dividend 1, which adds another 'A', so
        /// AA. Zero or a negative number gives an empty string.
        /// </summary>
        private static string getExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;
                columnName = System.Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Cuts the string at the first NUL and returns it unchanged when there is none.
        /// </summary>
        private static string trimNulls(string text)
        {
            int index = text.IndexOf('\0');
            if (index > -1)
            {
                text = text.Remove(index);
            }

            return text;
        }
    }

    /// <summary>
    /// Carries the parse result from getDataSamplerFileInfo to the writers. Data is the whole file,
    /// so the writers add XmlFileByteSize to the fixed 640 offset to find the first record.
    /// </summary>
    internal class DataSamplerFileInfo
    {
        internal DataSamplerFileInfo(IEnumerable<Tuple<String, String, uint>> feedsMetaData, int xmlFileByteSize, byte[] data, String dataSamplerName, String[] comments)
        {
            FeedsMetaData = feedsMetaData;
            XmlFileByteSize = xmlFileByteSize;
            Data = data;
            DataSamplerName = dataSamplerName;
            Comments = comments;
        }

        /// <summary>
        /// Each tuple is type code, display name and byte size, in the order the feeds appear both
        /// in the XML and in each record.
        /// </summary>
        public IEnumerable<Tuple<String, String, uint>> FeedsMetaData { get; }

        public int XmlFileByteSize { get; }

        public byte[] Data { get; }

        public String DataSamplerName { get; }

        public String[] Comments { get; }
    }
}
