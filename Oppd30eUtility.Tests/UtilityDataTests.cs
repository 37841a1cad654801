/*
 * xUnit tests that check embedded resource strings and the CSV map against the types that consume
 * them. They cover the LED series table, the selection lists bound by index to the library enums,
 * and the header and column order of the monitor CSV. Resource reads the neutral .resources stream
 * directly, so only neutral-culture strings are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using BELTEDOR.OPPD_IO;
using CsvHelper;
using Xunit;

namespace BELTEDOR.Oppd30eUtility.Tests
{
    public class UtilityDataTests
    {
        /// <summary>
        /// The utility's neutral resources, read from the assembly directly: under Mono, ResourceManager
        /// stops at the WPF assembly attributes it looks through.
        /// </summary>
        private static string Resource(string name)
        {
            // The ResourceSet is disposed after each lookup, so every call opens the stream again.
            var stream = typeof(LedProduct).Assembly.GetManifestResourceStream("BELTEDOR.Oppd30eUtility.Properties.Resources.resources");
            using (var set = new ResourceSet(stream))
                return set.GetString(name);
        }

        [Fact]
        public void LedTableNamesTheSeriesOfAnId()
        {
            // as LightControlViewModel.GetSeries reads it
            var series = new CsvReader(new StringReader(Resource("LED"))).GetRecords<LedProduct>().ToList();
            // 0x801 & 0x7ff is 0x001, so this looks up Id 1. The low 11 bits of a series value
            // select the table row.
            var lamp = series.Find(m => m.Id == (0x801 & 0x7ff));
            Assert.Equal("W", lamp.Color);
            Assert.Contains(series, m => m.Power == "-");
            // Ids must be unique, or a lookup by Id could hit the wrong row.
            Assert.Equal(series.Count, series.Select(m => m.Id).Distinct().Count());
        }

        [Fact]
        public void SelectionListsFollowTheLibraryEnums()
        {
            // bound as indexes: Freq, InputFilter, the time units and the sequence length (0-3)
            Assert.Equal(Enum.GetNames(typeof(FreqUnit)).Length, Resource("PwmFreqSource").Split(';').Length);
            Assert.Equal(Enum.GetNames(typeof(FilterUnit)).Length, Resource("InputFilterSource").Split(';').Length);
            Assert.Equal("ms", Resource("TimeUnitSource").Split(';')[(int)TimeUnit.MILLI_SEC]);
            Assert.Equal("μs", Resource("TimeUnitSource").Split(';')[(int)TimeUnit.μs]);
            Assert.Equal(4, Resource("LightSequenceSource").Split(';').Length);
        }

        [Fact]
        public void MonitorCsvHasTheStatusColumns()
        {
            // as MonitorControlViewModel.WriteCsv writes it
            var text = new StringWriter();
            var writer = new CsvWriter(text);
            writer.Configuration.RegisterClassMap<OppdStatusMap>();
            // Unset properties stay 0 and appear as 0 columns.
            writer.WriteRecords(new[] { new OppdStatus { Temperature = 31, Light1 = 500, Monitor2 = 7, Info = 8 } });
            writer.Flush();
            var lines = text.ToString().Trim().Split('\n');
            Assert.Equal("Date,Temperature,Light1,CorrLight1,Monitor1,LedTempr1,Light2,CorrLight2,Monitor2,LedTempr2,Info", lines[0].Trim());
            // EndsWith skips the leading Date column, whose text is not fixed.
            Assert.EndsWith(",31,500,0,0,0,0,0,7,0,8", lines[1].Trim());
        }
    }
}
