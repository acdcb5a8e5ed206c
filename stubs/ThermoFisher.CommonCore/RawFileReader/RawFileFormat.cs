// Stand-in for the instrument vendor's CommonCore data SDK (raw-file container).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.FilterEnums;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>
    /// The stand-in's own raw-file format: a BinaryWriter stream starting with "SCRAW", version 1, then the
    /// file header, sequence row, user labels, method texts and every device with its records. Values of log
    /// records keep their .NET type (a type tag precedes each value).
    /// </summary>
    internal static class RawFileFormat
    {
        private const string Magic = "SCRAW";
        private const int Version = 1;

        public static void Save(RawFileModel m, string path)
        {
            string temp = path + ".tmp";
            using (var w = new BinaryWriter(File.Create(temp), Encoding.UTF8))
            {
                w.Write(Magic);
                w.Write(Version);
                WriteHeader(w, m.Header);
                WriteSample(w, m.Sample);
                WriteStrings(w, m.UserLabels);
                w.Write(m.InAcquisition);
                w.Write(m.Methods.Count);
                foreach (var me in m.Methods)
                {
                    Str(w, me.Name); Str(w, me.FriendlyName); Str(w, me.Text);
                }
                w.Write(m.Devices.Count);
                foreach (var d in m.Devices) WriteDevice(w, d);
            }
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        public static RawFileModel Load(string path)
        {
            using (var r = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                // A raw file recorded by an instrument does not start with this marker, so this
                // stub rejects it with InvalidDataException. The vendor's library reads such
                // files, and this stub opens only files that Save above has written.
                if (r.ReadString() != Magic) throw new InvalidDataException("Not a raw file of this format: " + path);
                if (r.ReadInt32() != Version) throw new InvalidDataException("Unknown raw file version: " + path);
                var m = new RawFileModel();
                m.Header = ReadHeader(r);
                m.Sample = ReadSample(r);
                m.UserLabels = ReadStrings(r);
                m.InAcquisition = r.ReadBoolean();
                int methods = r.ReadInt32();
                for (int i = 0; i < methods; i++)
                {
                    m.Methods.Add(new MethodEntry { Name = RStr(r), FriendlyName = RStr(r), Text = RStr(r) });
                }
                int devices = r.ReadInt32();
                for (int i = 0; i < devices; i++) m.Devices.Add(ReadDevice(r));
                return m;
            }
        }

        public static void WriteSampleList(string path, IList<SampleInformation> samples)
        {
            using (var w = new BinaryWriter(File.Create(path), Encoding.UTF8))
            {
                w.Write("SCSEQ");
                w.Write(samples.Count);
                foreach (var s in samples) WriteSample(w, s);
            }
        }

        public static List<SampleInformation> ReadSampleList(string path)
        {
            using (var r = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
            {
                if (r.ReadString() != "SCSEQ") throw new InvalidDataException("Not a sequence file of this format: " + path);
                int n = r.ReadInt32();
                var list = new List<SampleInformation>();
                for (int i = 0; i < n; i++) list.Add(ReadSample(r));
                return list;
            }
        }

        // ---- parts ----

        private static void WriteHeader(BinaryWriter w, FileHeader h)
        {
            w.Write(h.CreationDate.ToBinary()); w.Write(h.ModifiedDate.ToBinary()); w.Write((int)h.FileType); w.Write(h.Revision);
            Str(w, h.WhoCreatedId); Str(w, h.WhoModifiedId); Str(w, h.FileDescription);
        }

        private static FileHeader ReadHeader(BinaryReader r)
        {
            return new FileHeader
            {
                CreationDate = DateTime.FromBinary(r.ReadInt64()), ModifiedDate = DateTime.FromBinary(r.ReadInt64()),
                FileType = (FileType)r.ReadInt32(), Revision = r.ReadInt32(),
                WhoCreatedId = RStr(r), WhoModifiedId = RStr(r), FileDescription = RStr(r)
            };
        }

        private static void WriteSample(BinaryWriter w, SampleInformation s)
        {
            Str(w, s.Comment); Str(w, s.SampleId); Str(w, s.SampleName); Str(w, s.Vial); w.Write(s.InjectionVolume);
            Str(w, s.Barcode); w.Write((int)s.BarcodeStatus); Str(w, s.CalibrationLevel); w.Write(s.DilutionFactor);
            Str(w, s.InstrumentMethodFile); Str(w, s.RawFileName); Str(w, s.CalibrationFile); w.Write(s.IstdAmount);
            w.Write(s.RowNumber); Str(w, s.Path); Str(w, s.ProcessingMethodFile); w.Write((int)s.SampleType);
            w.Write(s.SampleVolume); w.Write(s.SampleWeight); WriteStrings(w, s.UserText);
        }

        private static SampleInformation ReadSample(BinaryReader r)
        {
            return new SampleInformation
            {
                Comment = RStr(r), SampleId = RStr(r), SampleName = RStr(r), Vial = RStr(r), InjectionVolume = r.ReadDouble(),
                Barcode = RStr(r), BarcodeStatus = (BarcodeStatusType)r.ReadInt32(), CalibrationLevel = RStr(r), DilutionFactor = r.ReadDouble(),
                InstrumentMethodFile = RStr(r), RawFileName = RStr(r), CalibrationFile = RStr(r), IstdAmount = r.ReadDouble(),
                RowNumber = r.ReadInt32(), Path = RStr(r), ProcessingMethodFile = RStr(r), SampleType = (SampleType)r.ReadInt32(),
                SampleVolume = r.ReadDouble(), SampleWeight = r.ReadDouble(), UserText = ReadStrings(r)
            };
        }

        private static void WriteDevice(BinaryWriter w, DeviceModel d)
        {
            w.Write((int)d.Type);
            w.Write((int)d.HighestPacketType);
            var i = d.Instrument;
            Str(w, i.Name); Str(w, i.Model); Str(w, i.SerialNumber); Str(w, i.SoftwareVersion); Str(w, i.HardwareVersion);
            WriteStrings(w, i.ChannelLabels); w.Write((int)i.Units); Str(w, i.Flags); Str(w, i.AxisLabelX); Str(w, i.AxisLabelY); w.Write(i.IsValid);
            var ri = d.RunInfo;
            w.Write(ri.ExpectedRunTime); w.Write(ri.MassResolution); w.Write(ri.Precision); Str(w, ri.Comment1); Str(w, ri.Comment2);
            WriteHeaders(w, d.StatusHeader); WriteHeaders(w, d.TrailerHeader); WriteHeaders(w, d.TuneHeader);
            w.Write(d.EventSegments.Count);
            foreach (var seg in d.EventSegments)
            {
                w.Write(seg.Length);
                foreach (var e in seg) WriteEvent(w, e);
            }
            w.Write(d.Scans.Count);
            foreach (var s in d.Scans) WriteScan(w, s);
            WriteRows(w, d.Trailers);
            w.Write(d.StatusLog.Count);
            foreach (var e in d.StatusLog) { w.Write(e.Key); WriteValues(w, e.Value); }
            WriteRows(w, d.Tunes);
            w.Write(d.Errors.Count);
            foreach (var e in d.Errors) { w.Write(e.Key); Str(w, e.Value); }
        }

        private static DeviceModel ReadDevice(BinaryReader r)
        {
            var d = new DeviceModel { Type = (Device)r.ReadInt32(), HighestPacketType = (SpectrumPacketType)r.ReadInt32() };
            d.Instrument = new InstrumentData
            {
                Name = RStr(r), Model = RStr(r), SerialNumber = RStr(r), SoftwareVersion = RStr(r), HardwareVersion = RStr(r),
                ChannelLabels = ReadStrings(r), Units = (DataUnits)r.ReadInt32(), Flags = RStr(r), AxisLabelX = RStr(r), AxisLabelY = RStr(r), IsValid = r.ReadBoolean()
            };
            d.RunInfo = new MassSpecRunHeaderInfo { ExpectedRunTime = r.ReadDouble(), MassResolution = r.ReadDouble(), Precision = r.ReadInt32(), Comment1 = RStr(r), Comment2 = RStr(r) };
            d.StatusHeader = ReadHeaders(r); d.TrailerHeader = ReadHeaders(r); d.TuneHeader = ReadHeaders(r);
            int segments = r.ReadInt32();
            for (int s = 0; s < segments; s++)
            {
                var seg = new ScanEventBuilder[r.ReadInt32()];
                for (int e = 0; e < seg.Length; e++) seg[e] = ReadEvent(r);
                d.EventSegments.Add(seg);
            }
            int scans = r.ReadInt32();
            for (int s = 0; s < scans; s++) d.Scans.Add(ReadScan(r));
            d.Trailers = ReadRows(r);
            int status = r.ReadInt32();
            for (int s = 0; s < status; s++) d.StatusLog.Add(new KeyValuePair<double, object[]>(r.ReadDouble(), ReadValues(r)));
            d.Tunes = ReadRows(r);
            int errors = r.ReadInt32();
            for (int s = 0; s < errors; s++) d.Errors.Add(new KeyValuePair<double, string>(r.ReadDouble(), RStr(r)));
            return d;
        }

        private static void WriteScan(BinaryWriter w, ScanRecord s)
        {
            var st = s.Statistics;
            w.Write(st.ScanNumber); w.Write(st.StartTime); w.Write(st.TIC); w.Write(st.BasePeakMass); w.Write(st.BasePeakIntensity);
            w.Write(st.LowMass); w.Write(st.HighMass); w.Write(st.PacketCount); w.Write(st.PacketType); w.Write(st.ScanEventNumber);
            w.Write(st.SegmentNumber); w.Write(st.IsCentroidScan); w.Write(st.ShortWavelength); w.Write(st.LongWavelength); Str(w, st.ScanType);
            WriteEvent(w, s.Event);
            var d = s.Data;
            w.Write(d.ScanNumber); Doubles(w, d.Positions); Doubles(w, d.Intensities);
            Ints(w, (d.Flags ?? new PeakOptions[0]).Select(f => (int)f).ToArray()); Ints(w, d.SegmentLengths);
            w.Write((d.Ranges ?? new Range[0]).Length);
            foreach (var rg in d.Ranges ?? new Range[0]) { w.Write(rg.Low); w.Write(rg.High); }
            w.Write(s.Centroids != null);
            if (s.Centroids != null)
            {
                var c = s.Centroids;
                w.Write(c.ScanNumber); w.Write(c.Length);
                Doubles(w, c.Masses); Doubles(w, c.Intensities); Doubles(w, c.Resolutions); Doubles(w, c.Baselines);
                Doubles(w, c.Noises); Doubles(w, c.Charges); Ints(w, (c.Flags ?? new PeakOptions[0]).Select(f => (int)f).ToArray()); Doubles(w, c.Coefficients);
            }
            w.Write(s.Noise != null);
            if (s.Noise != null)
            {
                w.Write(s.Noise.Length);
                foreach (var n in s.Noise) { w.Write(n.Mass); w.Write(n.Noise); w.Write(n.Baseline); }
            }
            w.Write(s.Frequencies != null);
            if (s.Frequencies != null) Doubles(w, s.Frequencies);
            w.Write(s.Extended?.Count ?? 0);
            foreach (var e in s.Extended ?? new List<IDataSegment>()) { w.Write(e.Header); w.Write(e.Bytes.Length); w.Write(e.Bytes); }
        }

        private static ScanRecord ReadScan(BinaryReader r)
        {
            var s = new ScanRecord();
            s.Statistics = new ScanStatistics
            {
                ScanNumber = r.ReadInt32(), StartTime = r.ReadDouble(), TIC = r.ReadDouble(), BasePeakMass = r.ReadDouble(), BasePeakIntensity = r.ReadDouble(),
                LowMass = r.ReadDouble(), HighMass = r.ReadDouble(), PacketCount = r.ReadInt32(), PacketType = r.ReadInt32(), ScanEventNumber = r.ReadInt32(),
                SegmentNumber = r.ReadInt32(), IsCentroidScan = r.ReadBoolean(), ShortWavelength = r.ReadDouble(), LongWavelength = r.ReadDouble(), ScanType = RStr(r)
            };
            s.Event = ReadEvent(r);
            s.Data = new SegmentedScan
            {
                ScanNumber = r.ReadInt32(), Positions = RDoubles(r), Intensities = RDoubles(r),
                Flags = RInts(r).Select(f => (PeakOptions)f).ToArray(), SegmentLengths = RInts(r)
            };
            var ranges = new Range[r.ReadInt32()];
            for (int i = 0; i < ranges.Length; i++) ranges[i] = new Range(r.ReadDouble(), r.ReadDouble());
            s.Data.Ranges = ranges;
            if (r.ReadBoolean())
            {
                s.Centroids = new CentroidStream
                {
                    ScanNumber = r.ReadInt32(), Length = r.ReadInt32(),
                    Masses = RDoubles(r), Intensities = RDoubles(r), Resolutions = RDoubles(r), Baselines = RDoubles(r),
                    Noises = RDoubles(r), Charges = RDoubles(r), Flags = RInts(r).Select(f => (PeakOptions)f).ToArray(), Coefficients = RDoubles(r)
                };
                s.Centroids.RefreshBaseDetails();
            }
            if (r.ReadBoolean())
            {
                s.Noise = new NoiseAndBaseline[r.ReadInt32()];
                for (int i = 0; i < s.Noise.Length; i++) s.Noise[i] = new NoiseAndBaseline { Mass = r.ReadSingle(), Noise = r.ReadSingle(), Baseline = r.ReadSingle() };
            }
            if (r.ReadBoolean()) s.Frequencies = RDoubles(r);
            int extended = r.ReadInt32();
            if (extended > 0)
            {
                s.Extended = new List<IDataSegment>(extended);
                for (int i = 0; i < extended; i++) { var header = r.ReadUInt32(); s.Extended.Add(new DataSegment(header, r.ReadBytes(r.ReadInt32()))); }
            }
            return s;
        }

        private static void WriteEvent(BinaryWriter w, ScanEventBuilder e)
        {
            w.Write((int)e.MSOrder); w.Write((int)e.Polarity); w.Write((int)e.ScanData); w.Write((int)e.IonizationMode);
            w.Write((int)e.MassAnalyzer); w.Write((int)e.ScanMode); w.Write((int)e.Dependent); w.Write((int)e.AccurateMass);
            w.Write((int)e.HigherEnergyCiD); w.Write((int)e.SourceFragmentation); w.Write(e.IsCustom); w.Write(e.ScanTypeIndex);
            w.Write(e.MassPrecision); Str(w, e.Name);
            w.Write(e.MassRangeCount);
            for (int i = 0; i < e.MassRangeCount; i++) { w.Write(e.GetMassRange(i).Low); w.Write(e.GetMassRange(i).High); }
            w.Write(e.SourceFragmentationInfoCount);
            for (int i = 0; i < e.SourceFragmentationInfoCount; i++) w.Write(e.GetSourceFragmentationInfo(i));
            w.Write(e.MassCount);
            for (int i = 0; i < e.MassCount; i++)
            {
                var x = e.GetReaction(i);
                w.Write(x.PrecursorMass); w.Write(x.CollisionEnergy); w.Write(x.IsolationWidth); w.Write((int)x.ActivationType); w.Write(x.MultipleActivation);
            }
            w.Write(e.MassCalibratorCount);
            for (int i = 0; i < e.MassCalibratorCount; i++) w.Write(e.GetMassCalibrator(i));
        }

        private static ScanEventBuilder ReadEvent(BinaryReader r)
        {
            var e = new ScanEventBuilder
            {
                MSOrder = (MSOrderType)r.ReadInt32(), Polarity = (PolarityType)r.ReadInt32(), ScanData = (ScanDataType)r.ReadInt32(),
                IonizationMode = (IonizationModeType)r.ReadInt32(), MassAnalyzer = (MassAnalyzerType)r.ReadInt32(), ScanMode = (ScanModeType)r.ReadInt32(),
                Dependent = (TriState)r.ReadInt32(), AccurateMass = (EventAccurateMass)r.ReadInt32(), HigherEnergyCiD = (TriState)r.ReadInt32(),
                SourceFragmentation = (TriState)r.ReadInt32(), IsCustom = r.ReadBoolean(), ScanTypeIndex = r.ReadInt32(), MassPrecision = r.ReadInt32(), Name = RStr(r)
            };
            int n = r.ReadInt32();
            for (int i = 0; i < n; i++) e.AddMassRange(new Range(r.ReadDouble(), r.ReadDouble()));
            var sourceFragmentation = e.SourceFragmentation;
            n = r.ReadInt32();
            for (int i = 0; i < n; i++) e.AddSourceFragmentationInfo(r.ReadDouble());
            e.SourceFragmentation = sourceFragmentation;
            n = r.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                e.AddReaction(new MsReaction
                {
                    PrecursorMass = r.ReadDouble(), CollisionEnergy = r.ReadDouble(), IsolationWidth = r.ReadDouble(),
                    ActivationType = (ActivationType)r.ReadInt32(), MultipleActivation = r.ReadBoolean()
                });
            }
            n = r.ReadInt32();
            for (int i = 0; i < n; i++) e.AddMassCalibrator(r.ReadDouble());
            return e;
        }

        private static void WriteHeaders(BinaryWriter w, HeaderItem[] items)
        {
            items = items ?? new HeaderItem[0];
            w.Write(items.Length);
            foreach (var h in items)
            {
                Str(w, h.Label); w.Write((int)h.DataType); w.Write(h.StringLengthOrPrecision); w.Write(h.IsScientificNotation);
            }
        }

        private static HeaderItem[] ReadHeaders(BinaryReader r)
        {
            var items = new HeaderItem[r.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new HeaderItem(RStr(r), (GenericDataTypes)r.ReadInt32(), r.ReadInt32(), r.ReadBoolean());
            }
            return items;
        }

        private static void WriteRows(BinaryWriter w, List<object[]> rows)
        {
            w.Write(rows.Count);
            foreach (var row in rows) WriteValues(w, row);
        }

        private static List<object[]> ReadRows(BinaryReader r)
        {
            int n = r.ReadInt32();
            var rows = new List<object[]>(n);
            for (int i = 0; i < n; i++) rows.Add(ReadValues(r));
            return rows;
        }

        private static void WriteValues(BinaryWriter w, object[] values)
        {
            values = values ?? new object[0];
            w.Write(values.Length);
            foreach (var v in values)
            {
                switch (v)
                {
                    case null: w.Write((byte)0); break;
                    case bool b: w.Write((byte)1); w.Write(b); break;
                    case byte b: w.Write((byte)2); w.Write(b); break;
                    case sbyte b: w.Write((byte)3); w.Write(b); break;
                    case short s: w.Write((byte)4); w.Write(s); break;
                    case ushort s: w.Write((byte)5); w.Write(s); break;
                    case int i: w.Write((byte)6); w.Write(i); break;
                    case uint i: w.Write((byte)7); w.Write(i); break;
                    case long l: w.Write((byte)8); w.Write(l); break;
                    case ulong l: w.Write((byte)9); w.Write(l); break;
                    case float f: w.Write((byte)10); w.Write(f); break;
                    case double d: w.Write((byte)11); w.Write(d); break;
                    case char c: w.Write((byte)12); w.Write(c); break;
                    default: w.Write((byte)13); w.Write(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
                }
            }
        }

        private static object[] ReadValues(BinaryReader r)
        {
            var values = new object[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
            {
                switch (r.ReadByte())
                {
                    case 0: values[i] = null; break;
                    case 1: values[i] = r.ReadBoolean(); break;
                    case 2: values[i] = r.ReadByte(); break;
                    case 3: values[i] = r.ReadSByte(); break;
                    case 4: values[i] = r.ReadInt16(); break;
                    case 5: values[i] = r.ReadUInt16(); break;
                    case 6: values[i] = r.ReadInt32(); break;
                    case 7: values[i] = r.ReadUInt32(); break;
                    case 8: values[i] = r.ReadInt64(); break;
                    case 9: values[i] = r.ReadUInt64(); break;
                    case 10: values[i] = r.ReadSingle(); break;
                    case 11: values[i] = r.ReadDouble(); break;
                    case 12: values[i] = r.ReadChar(); break;
                    default: values[i] = r.ReadString(); break;
                }
            }
            return values;
        }

        private static void Str(BinaryWriter w, string s)
        {
            w.Write(s != null);
            if (s != null) w.Write(s);
        }

        private static string RStr(BinaryReader r)
        {
            return r.ReadBoolean() ? r.ReadString() : null;
        }

        private static void WriteStrings(BinaryWriter w, string[] values)
        {
            w.Write(values != null);
            if (values == null) return;
            w.Write(values.Length);
            foreach (var v in values) Str(w, v);
        }

        private static string[] ReadStrings(BinaryReader r)
        {
            if (!r.ReadBoolean()) return null;
            var values = new string[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = RStr(r);
            return values;
        }

        private static void Doubles(BinaryWriter w, double[] values)
        {
            values = values ?? new double[0];
            w.Write(values.Length);
            foreach (var v in values) w.Write(v);
        }

        private static double[] RDoubles(BinaryReader r)
        {
            var values = new double[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = r.ReadDouble();
            return values;
        }

        private static void Ints(BinaryWriter w, int[] values)
        {
            values = values ?? new int[0];
            w.Write(values.Length);
            foreach (var v in values) w.Write(v);
        }

        private static int[] RInts(BinaryReader r)
        {
            var values = new int[r.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = r.ReadInt32();
            return values;
        }
    }
}
