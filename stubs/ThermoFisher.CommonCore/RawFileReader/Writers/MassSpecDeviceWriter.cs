// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Writes an MS device: PrepareForRun first, then scans (numbered 1, 2 ... in writing order) and records.</summary>
    internal class MassSpecDeviceWriter : DeviceWriterBase, IMassSpecDeviceWriter
    {
        private bool _prepared;

        public MassSpecDeviceWriter(string fileName, SpectrumPacketType highestTypeUsed) : base(fileName, ThermoFisher.CommonCore.Data.Business.Device.MS)
        {
            if (Dev != null) Dev.HighestPacketType = highestTypeUsed;
        }

        protected override bool KeepDevice
        {
            get { return _prepared; }
        }

        public bool PrepareForRun(IInstrumentDataAccess instrumentData, IMassSpecGenericHeaders genericHeaders, IMassSpecRunHeaderInfo runHeaderInfo, IScanEvents scanEvents)
        {
            bool ok = Do(() =>
            {
                Dev.Instrument = InstrumentData.From(instrumentData);
                if (runHeaderInfo != null)
                {
                    Dev.RunInfo = new MassSpecRunHeaderInfo
                    {
                        ExpectedRunTime = runHeaderInfo.ExpectedRunTime, MassResolution = runHeaderInfo.MassResolution, Precision = runHeaderInfo.Precision,
                        Comment1 = runHeaderInfo.Comment1 ?? string.Empty, Comment2 = runHeaderInfo.Comment2 ?? string.Empty
                    };
                }
                if (genericHeaders != null)
                {
                    Dev.StatusHeader = CopyHeaders(genericHeaders.StatusLogHeader);
                    Dev.TrailerHeader = CopyHeaders(genericHeaders.TrailerExtraHeader);
                    Dev.TuneHeader = CopyHeaders(genericHeaders.TuneHeader);
                }
                Dev.EventSegments.Clear();
                if (scanEvents != null)
                {
                    for (int s = 0; s < scanEvents.ScanEventSegments; s++)
                    {
                        var seg = new ScanEventBuilder[scanEvents.GetEventCount(s)];
                        for (int e = 0; e < seg.Length; e++) seg[e] = new ScanEventBuilder(scanEvents.GetEvent(s, e));
                        Dev.EventSegments.Add(seg);
                    }
                }
            });
            _prepared = ok;
            return ok;
        }

        public bool WriteInstData(IMsInstrumentData data)
        {
            if (!Ready()) return false;
            if (data == null || (data.ScanData == null && data.CentroidData == null))
            {
                Fail("No scan data to write.");
                return false;
            }
            return Do(() =>
            {
                var record = new ScanRecord
                {
                    Event = data.EventData == null ? new ScanEventBuilder() : new ScanEventBuilder(data.EventData),
                    Data = data.ScanData != null ? data.ScanData.DeepClone() : data.CentroidData.ToSegmentedScan(),
                    Centroids = data.CentroidData == null ? null : data.CentroidData.DeepClone(),
                    Noise = data.NoiseData == null ? null : data.NoiseData.Select(n => new NoiseAndBaseline { Mass = n.Mass, Noise = n.Noise, Baseline = n.Baseline }).ToArray(),
                    Frequencies = data.Frequencies == null ? null : (double[])data.Frequencies.Clone(),
                    Extended = (data as MsInstrumentData)?.ExtendedData?.Select(e => (IDataSegment)new DataSegment(e.Header, (byte[])e.Bytes.Clone())).ToList()
                };
                var stats = data.StatisticsData == null ? StatisticsOf(record) : data.StatisticsData.Clone();
                stats.ScanNumber = Dev.Scans.Count + 1;
                record.Statistics = stats;
                record.Data.ScanNumber = stats.ScanNumber;
                if (record.Centroids != null) record.Centroids.ScanNumber = stats.ScanNumber;
                Dev.Scans.Add(record);
            });
        }

        public bool WriteStatusLog(double retentionTime, object[] values)
        {
            return Ready() && Do(() => Dev.StatusLog.Add(new KeyValuePair<double, object[]>(retentionTime, Copy(values))));
        }

        public bool WriteTuneData(object[] values)
        {
            return Ready() && Do(() => Dev.Tunes.Add(Copy(values)));
        }

        public bool WriteErrorLog(float retentionTime, string message)
        {
            return Ready() && Do(() => Dev.Errors.Add(new KeyValuePair<double, string>(retentionTime, message ?? string.Empty)));
        }

        /// <summary>A row shorter than the trailer header gets each missing column's zero value, so every row has all columns.</summary>
        public bool WriteTrailerExtraData(object[] values)
        {
            return Ready() && Do(() => Dev.Trailers.Add(Padded(Copy(values), Dev.TrailerHeader)));
        }

        private static object[] Padded(object[] values, IHeaderItem[] header)
        {
            if (values == null || header == null || values.Length >= header.Length) return values;
            var row = new object[header.Length];
            Array.Copy(values, row, values.Length);
            for (int i = values.Length; i < header.Length; i++)
            {
                switch (header[i].DataType)
                {
                    case GenericDataTypes.CHAR_STRING:
                    case GenericDataTypes.WCHAR_STRING: row[i] = string.Empty; break;
                    case GenericDataTypes.TRUEFALSE:
                    case GenericDataTypes.YESNO:
                    case GenericDataTypes.ONOFF: row[i] = false; break;
                    case GenericDataTypes.FLOAT: row[i] = 0f; break;
                    case GenericDataTypes.DOUBLE: row[i] = 0d; break;
                    default: row[i] = 0; break;
                }
            }
            return row;
        }

        /// <summary>Unpacks the bytes by the trailer header's column types (little-endian, fixed sizes, strings of their set length).</summary>
        public bool WriteTrailerExtraData(byte[] packedValues)
        {
            if (!Ready()) return false;
            var header = Dev.TrailerHeader;
            var values = new object[header.Length];
            int at = 0;
            try
            {
                for (int i = 0; i < header.Length; i++)
                {
                    switch (header[i].DataType)
                    {
                        case GenericDataTypes.CHAR: values[i] = (sbyte)packedValues[at]; at += 1; break;
                        case GenericDataTypes.UCHAR: values[i] = packedValues[at]; at += 1; break;
                        case GenericDataTypes.TRUEFALSE:
                        case GenericDataTypes.YESNO:
                        case GenericDataTypes.ONOFF: values[i] = packedValues[at] != 0; at += 1; break;
                        case GenericDataTypes.SHORT: values[i] = BitConverter.ToInt16(packedValues, at); at += 2; break;
                        case GenericDataTypes.USHORT: values[i] = BitConverter.ToUInt16(packedValues, at); at += 2; break;
                        case GenericDataTypes.LONG: values[i] = BitConverter.ToInt32(packedValues, at); at += 4; break;
                        case GenericDataTypes.ULONG: values[i] = BitConverter.ToUInt32(packedValues, at); at += 4; break;
                        case GenericDataTypes.FLOAT: values[i] = BitConverter.ToSingle(packedValues, at); at += 4; break;
                        case GenericDataTypes.DOUBLE: values[i] = BitConverter.ToDouble(packedValues, at); at += 8; break;
                        case GenericDataTypes.CHAR_STRING:
                            values[i] = Encoding.ASCII.GetString(packedValues, at, header[i].StringLengthOrPrecision).TrimEnd('\0');
                            at += header[i].StringLengthOrPrecision;
                            break;
                        case GenericDataTypes.WCHAR_STRING:
                            values[i] = Encoding.Unicode.GetString(packedValues, at, 2 * header[i].StringLengthOrPrecision).TrimEnd('\0');
                            at += 2 * header[i].StringLengthOrPrecision;
                            break;
                        default: values[i] = null; break;
                    }
                }
            }
            catch (ArgumentException)
            {
                Fail("The trailer bytes are shorter than the trailer header.");
                return false;
            }
            return WriteTrailerExtraData(values);
        }

        /// <summary>Statistics worked out from the data, for scans written without any.</summary>
        private static ScanStatistics StatisticsOf(ScanRecord record)
        {
            var scan = new Scan { SegmentedScan = record.Data, CentroidScan = record.Centroids };
            scan.RecalculateStatistics();
            var stats = scan.ScanStatistics;
            var masses = scan.HasCentroidStream ? record.Centroids.Masses : record.Data.Positions;
            stats.LowMass = masses.Length > 0 ? masses.Min() : 0;
            stats.HighMass = masses.Length > 0 ? masses.Max() : 0;
            stats.IsCentroidScan = scan.HasCentroidStream;
            return stats;
        }

        private bool Ready()
        {
            if (Session == null) return false;
            if (!_prepared)
            {
                Fail("PrepareForRun must be called before data is written.");
                return false;
            }
            return true;
        }

        private static object[] Copy(object[] values)
        {
            return values == null ? new object[0] : (object[])values.Clone();
        }

        private static HeaderItem[] CopyHeaders(IHeaderItem[] items)
        {
            if (items == null) return new HeaderItem[0];
            return items.Select(h => h == null
                ? new HeaderItem()
                : new HeaderItem(h.Label ?? string.Empty, h.DataType, h.StringLengthOrPrecision, h.IsScientificNotation)).ToArray();
        }
    }
}
