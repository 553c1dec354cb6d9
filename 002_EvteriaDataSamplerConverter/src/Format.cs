/*
 * Selects which writer Converter.Convert uses: workbook or delimited text.
 */
namespace Evteria.DataSampler.Converter
{
    public enum Format
    {
        XLSX,
        CSV
    }
}
