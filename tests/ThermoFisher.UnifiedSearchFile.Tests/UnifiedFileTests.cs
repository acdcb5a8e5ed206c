/*
 * Round-trips spectra and search results through the binary SRF search file and through the DTA
 * and OUT text formats. The helpers build headers, peak lists, peptides and proteins with fixed
 * values. Peptide and Protein copy strings into the entries' existing character arrays, so unused
 * slots stay as they were. Writing an SRF follows a set order: NumberOfEntries, then WriteDta and
 * WriteOut per index, then WriteFileHeader, and FileClose last. Reading it back must give the same
 * values, and two readers of one file must compare equal.
 */
using System.Collections.Generic;
using System.IO;
using ThermoFisher.UnifiedSearchFile;
using Xunit;

namespace ThermoFisher.UnifiedSearchFile.Tests
{
    public class UnifiedFileTests
    {
        private static string NewFolder()
        {
            // no dots in the folder: the DTA and OUT readers take scan numbers from the dotted path
            var dir = Path.Combine(Path.GetTempPath(), "usf" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The charge and peak count are supplied by the caller so the header agrees with the peak
        /// list it goes with.
        /// </summary>
        private static DtaHeader DtaHeaderFor(double mass, short charge, int peaks)
        {
            return new DtaHeader { Mass = mass, Charge = charge, Peaks = peaks, Intensity = 1000f, MSn = 2 };
        }

        /// <summary>
        /// Arguments come in mass, intensity pairs: Peaks(100.5f, 10f, 200.25f, 20f) gives two
        /// peaks. An odd count makes the i + 1 read go out of range.
        /// </summary>
        private static List<DtaPeak> Peaks(params float[] massIntensity)
        {
            var list = new List<DtaPeak>();
            for (int i = 0; i < massIntensity.Length; i += 2)
                list.Add(new DtaPeak { Mass = massIntensity[i], Intensity = massIntensity[i + 1] });
            return list;
        }

        private static OutHeader OutHeaderFor(double mass, short charge)
        {
            // NumProteins is 10, which the OUT text test reads back.
            return new OutHeader { PeptideMass = mass, Charge = charge, Peptides = 1, Duplicates = 1, NumProteins = 10, Intensity = 500f };
        }

        private static PeptideEntry Peptide(string sequence, double mass, float xcorr)
        {
            var p = new PeptideEntry { Mass = mass, Xcorr = xcorr, DeltaCn = 0.1f, Sp = 300f, Score2 = 0.5f, IonsMatched = 7, IonsTotal = 12, EntryId = 3 };
            sequence.ToCharArray().CopyTo(p.Sequence, 0);
            "sp|P1|TEST".ToCharArray().CopyTo(p.Description, 0);
            return p;
        }

        private static ProteinEntry Protein(string description)
        {
            var p = new ProteinEntry { EntryId = 4, Match = 1 };
            description.ToCharArray().CopyTo(p.Description, 0);
            return p;
        }

        [Fact]
        public void SearchFileWithTwoEntriesReadsBackWhatWasWritten()
        {
            var path = Path.Combine(NewFolder(), "run.srf");
            var dtaPeaks = new[] { Peaks(100.5f, 10f, 200.25f, 20f), Peaks(300.125f, 30f, 400f, 40f, 500f, 50f) };
            var peptides = new[] { Peptide("PEPTIDEK", 927.45, 2.5f), Peptide("SAMPLER", 803.4, 3.1f) };

            var writer = new UnifiedFile(path, SRFFileMode.WriteFileMode);
            writer.NumberOfEntries(2);
            for (int i = 0; i < 2; i++)
            {
                // Entry i gets scans 100 + i and 101 + i, mass 900 + i and charge 2 + i. For entry
                // 1 that is scans 101 and 102, mass 901 and charge 3.
                Assert.True(writer.WriteDta(i, 100 + i, 101 + i, DtaHeaderFor(900.0 + i, (short)(2 + i), dtaPeaks[i].Count), dtaPeaks[i]));
                Assert.True(writer.WriteOut(i, OutHeaderFor(900.0 + i, (short)(2 + i)), new List<PeptideEntry> { peptides[i] }, new List<ProteinEntry> { Protein("sp|P2|DUP" + i) }));
            }
            // The header with the entry count is written after the entries.
            Assert.True(writer.WriteFileHeader(2));
            writer.FileClose();

            var reader = new UnifiedFile(path, SRFFileMode.ReadFileMode);
            // The reader reports version 5 for a file this writer produced.
            Assert.Equal(5, reader.Version);
            Assert.Equal(2, reader.Header.Entries);
            for (int i = 0; i < 2; i++)
            {
                var dta = reader.ReadDta(i);
                Assert.NotNull(dta);
                Assert.Equal(100 + i, dta.ScanNumber1);
                Assert.Equal(101 + i, dta.ScanNumber2);
                Assert.Equal(2 + i, dta.Charge);
                Assert.Equal(900.0 + i, dta.Header.Mass);
                Assert.Equal(dtaPeaks[i].Count, dta.Peaks.Count);
                for (int p = 0; p < dtaPeaks[i].Count; p++)
                    Assert.True(dtaPeaks[i][p] == dta.Peaks[p]);

                var result = reader.ReadOut(i);
                Assert.NotNull(result);
                Assert.Equal(900.0 + i, result.Header.PeptideMass);
                Assert.Single(result.PeptideList);
                // The whole peptide entry must match through its == operator, arrays included.
                Assert.True(peptides[i] == result.PeptideList[0]);
                Assert.Single(result.ProteinList);
                // StartsWith, because the description array is longer than the text copied into
                // it.
                Assert.StartsWith("sp|P2|DUP" + i, new string(result.ProteinList[0].Description));
            }
            reader.FileClose();

            // a second reader of the same file compares equal; Compare answers true for "different"
            var first = new UnifiedFile(path, SRFFileMode.ReadFileMode);
            var second = new UnifiedFile(path, SRFFileMode.ReadFileMode);
            Assert.False(first.Compare(second, CompareInformation.AllInformation, out _));
            first.FileClose();
            second.FileClose();
        }

        [Fact]
        public void DtaTextFileRoundTripTakesScansFromTheName()
        {
            var dir = NewFolder();
            var dta = new Dta(5) { Header = DtaHeaderFor(1234.5678, 3, 2), Peaks = Peaks(150.25f, 12f, 250.5f, 34f) };
            // The file name carries scan 1200, scan 1205 and charge 3, which the reader parses
            // back.
            var path = Path.Combine(dir, "sample.1200.1205.3.dta");
            Assert.True(dta.SaveDtaFile(path));

            var back = new Dta(5);
            Assert.True(back.ReadDtaFile(path));
            Assert.Equal(1200, back.ScanNumber1);
            Assert.Equal(1205, back.ScanNumber2);
            Assert.Equal(3, back.Header.Charge);
            // Compared to 4 decimal places, since the text form need not keep every digit of the
            // double.
            Assert.Equal(1234.5678, back.Header.Mass, 4);
            Assert.Equal(2, back.Header.Peaks);
            Assert.Equal(250.5f, back.Peaks[1].Mass);
            Assert.Equal(34f, back.Peaks[1].Intensity);

            // an empty spectrum writes no file
            Assert.False(new Dta(5).SaveDtaFile(Path.Combine(dir, "empty.1.1.1.dta")));
            Assert.False(File.Exists(Path.Combine(dir, "empty.1.1.1.dta")));
        }

        [Fact]
        public void OutTextFileRoundTripKeepsHeaderAndPeptides()
        {
            var dir = NewFolder();
            var header = new SRFHeader();
            var result = new Out(5) { Header = OutHeaderFor(927.45, 2) };
            var peptide = Peptide("PEPTIDEK", 927.45, 2.5f);
            // Match is set so the protein list written with the peptide keeps a match count of 1.
            peptide.Match = 1;
            result.PeptideList.Add(peptide);
            result.ProteinList.Add(Protein("sp|P2|DUP"));
            // The name gives scan 1200 and charge 2 on reading back.
            var path = Path.Combine(dir, "sample.1200.1200.2.out");
            Assert.True(result.SaveOutFile(header, path));

            var back = new Out(5);
            Assert.True(back.ReadOutFile(path));
            Assert.Equal(1200, back.ScanNumber1);
            Assert.Equal(2, back.Charge);
            // The text form keeps the mass only to about two decimals, so 927.45 is compared at
            // that precision.
            Assert.Equal(927.45, back.Header.PeptideMass, 2);
            Assert.NotEmpty(back.PeptideList);
            Assert.StartsWith("PEPTIDEK", new string(back.PeptideList[0].Sequence).Trim('\0'));
            Assert.Equal(10, back.Header.NumProteins);
            Assert.Equal(1, Assert.Single(back.ProteinList).Match);

            // no precursor mass: nothing to write
            Assert.False(new Out(5).SaveOutFile(header, Path.Combine(dir, "none.1.1.1.out")));
        }

        [Fact]
        public void OutTextPadsADescriptionShorterThanItsColumn()
        {
            // type 2 and the SEQUEST layout; the column is 40 wide when no description holds a space
            foreach (short searchType in new short[] { 2, 0 })
            {
                var result = new Out(5) { Header = OutHeaderFor(927.45, 2) };
                result.Header.SearchType = searchType;
                var peptide = Peptide("PEPTIDEK", 927.45, 2.5f);
                // A fresh 10-character array replaces the padded one, so the description ends
                // exactly after "TEST".
                peptide.Description = "sp|P1|TEST".ToCharArray();
                result.PeptideList.Add(peptide);

                // 10 characters plus 30 spaces fill the 40-wide column in both layouts.
                Assert.Contains("sp|P1|TEST" + new string(' ', 30), result.ToString(new SRFHeader()));
            }
        }
    }
}
