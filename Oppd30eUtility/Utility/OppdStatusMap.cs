/*
 * CsvHelper map choosing which OppdStatus properties go into the monitor CSV. The order of the Map
 * calls is the column order, which UtilityDataTests checks header by header.
 */
using BELTEDOR.OPPD_IO;
using CsvHelper.Configuration;

namespace BELTEDOR.Oppd30eUtility
{
    /// <summary>
    /// モニタのCSV出力の列
    /// </summary>
    public sealed class OppdStatusMap : ClassMap<OppdStatus>
    {
        public OppdStatusMap()
        {
            Map(m => m.Date);
            Map(m => m.Temperature);
            Map(m => m.Light1);
            Map(m => m.CorrLight1);
            Map(m => m.Monitor1);
            Map(m => m.LedTempr1);
            Map(m => m.Light2);
            Map(m => m.CorrLight2);
            Map(m => m.Monitor2);
            Map(m => m.LedTempr2);
            Map(m => m.Info);
        }
    }
}
