/*
 * Keeps a sequence file writer alongside an in-memory list of samples that mirrors it. The
 * constructor first tries to read the file as a sequence and uses the result only to choose
 * whether the writer treats the file as new or existing. It then seeds the list from the writer's
 * current samples. Each added sample goes into both lists, converted to the library type for the
 * writer. Saving happens only through SaveSequence, and Dispose releases the writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.RawFileReader;
using TopDown.Tools;

namespace TopDown.Thermo
{
    public class SequenceWriter
        : IDisposable
    {
        private ISequenceFileWriter Writer { get; }

        private List<SampleInformation> _samples;

        public SequenceWriter(string filename)
        {
            ISequenceFileAccess sfa = SequenceFileReader.OpenSequence(filename);
            // A failed read or a null sample list both mean the file is treated as new; any other
            // outcome reuses it as an existing sequence.
            if (sfa.IsError || sfa.Samples == null)
            {
                // Create new
                this.Writer = SequenceFileWriterFactory.CreateSequenceFileWriter(filename, false);                
            }
            else
            {
                // Open existing
                this.Writer = SequenceFileWriterFactory.CreateSequenceFileWriter(filename, true);                
            }

            // Wrapping the writer's samples here keeps Samples in step with what the writer
            // already holds before any additions.
            _samples = Writer.Samples.Select(x => new SampleInformation(x)).ToList();
        }

        public IReadOnlyList<SampleInformation> Samples => _samples;

        public void AddSampleToSequence(SampleInformation sample)
        {
            _samples.Add(sample);
            // The sample is converted once, at add time, so later edits to its scalar properties
            // change only the local copy, while UserText is passed as the same array. If Writer or
            // its Samples is null, the sample lands only in the local list and the two lists
            // diverge.
            Writer?.Samples?.Add(sample.Convert());
        }

        /// <summary>
        /// Save the job to the file.
        /// </summary>
        /// <returns>True if the job was written to the file.</returns>
        public bool SaveSequence()
        {
            if (Writer == null)
            {
                // A missing writer reports false rather than throwing; otherwise the library's
                // Save result is passed through unchanged.
                return false;
            }
            return Writer.Save();
        }

        public void Dispose()
        {
            // Dispose does not call Save, so SaveSequence must come first for added samples to be
            // saved by this type.
            Writer?.Dispose();
        }
    }

    public class SampleInformation
    {
        /// <summary>
        /// Properties not in the parameter list keep their defaults: Comment and Barcode stay null,
        /// and DilutionFactor, IstdAmount, RowNumber, SampleVolume and SampleWeight stay 0.
        /// Example: a call with only the eight required arguments gives empty SampleName,
        /// CalibrationLevel and CalibrationFile, and BarcodeStatus NotRead.
        /// </summary>
        public SampleInformation(string rawFileName, string sampleId, string vial, string instrumentMethodFile, string processingMethodFile, double injectionVolume, SampleType sampleType, string path,string sampleName = "", string calibrationLevel = "", string calibrationFile = "", BarcodeStatusType barcodeStatus = BarcodeStatusType.NotRead)
        {
            SampleId = sampleId;
            InstrumentMethodFile = instrumentMethodFile;
            ProcessingMethodFile = processingMethodFile;
            InjectionVolume = injectionVolume;
            SampleName = sampleName;
            SampleType = sampleType;
            RawFileName = rawFileName;
            Vial = vial;
            Path = path;
            CalibrationLevel = calibrationLevel;
            CalibrationFile = calibrationFile;
            BarcodeStatus = barcodeStatus;
            // UserText starts as 20 empty strings rather than null, so Convert hands the writer a
            // filled array.
            UserText = Enumerable.Repeat(string.Empty, 20).ToArray();
        }

        /// <summary>
        /// Wraps a sample read from the writer by copying each property across; Convert maps the
        /// same properties back.
        /// </summary>
        internal SampleInformation(ThermoFisher.CommonCore.Data.Business.SampleInformation sampleInformation)
        {
            Comment = sampleInformation.Comment;
            SampleId = sampleInformation.SampleId;
            SampleName = sampleInformation.SampleName;
            Vial = sampleInformation.Vial;
            InjectionVolume = sampleInformation.InjectionVolume;
            Barcode = sampleInformation.Barcode;
            BarcodeStatus = sampleInformation.BarcodeStatus;
            CalibrationLevel = sampleInformation.CalibrationLevel;
            DilutionFactor = sampleInformation.DilutionFactor;
            InstrumentMethodFile = sampleInformation.InstrumentMethodFile;
            RawFileName = sampleInformation.RawFileName;
            CalibrationFile = sampleInformation.CalibrationFile;
            IstdAmount = sampleInformation.IstdAmount;
            RowNumber = sampleInformation.RowNumber;
            Path = sampleInformation.Path;
            ProcessingMethodFile = sampleInformation.ProcessingMethodFile;
            SampleType = sampleInformation.SampleType;
            SampleVolume = sampleInformation.SampleVolume;
            SampleWeight = sampleInformation.SampleWeight;
            UserText = sampleInformation.UserText;
        }

        public string Comment { get; set; }

        public string SampleId { get; set; }

        public string SampleName { get; set; }

        public string Vial { get; set; }

        public double InjectionVolume { get; set; }

        public string Barcode { get; set; }

        public BarcodeStatusType BarcodeStatus { get; set; }

        public string CalibrationLevel { get; set; }

        public double DilutionFactor { get; set; }

        public string InstrumentMethodFile { get; set; }

        public string RawFileName { get; set; }

        public string CalibrationFile { get; set; }

        public double IstdAmount { get; set; }

        public int RowNumber { get; set; }

        public string Path { get; set; }

        public string ProcessingMethodFile { get; set; }

        public SampleType SampleType { get; set; }

        public double SampleVolume { get; set; }

        public double SampleWeight { get; set; }

        public string[] UserText { get; set; }

        /// <summary>
        /// Builds a new library object on every call, so the result is independent of this instance
        /// except for the shared UserText array.
        /// </summary>
        internal ThermoFisher.CommonCore.Data.Business.SampleInformation Convert()
        {
            return new ThermoFisher.CommonCore.Data.Business.SampleInformation()
            {
                Comment = Comment,
                SampleId = SampleId,
                SampleName = SampleName,
                Vial = Vial,
                InjectionVolume = InjectionVolume,
                Barcode = Barcode,
                BarcodeStatus = BarcodeStatus,
                CalibrationLevel = CalibrationLevel,
                DilutionFactor = DilutionFactor,
                InstrumentMethodFile = InstrumentMethodFile,
                RawFileName = RawFileName,
                CalibrationFile = CalibrationFile,
                IstdAmount = IstdAmount,
                RowNumber = RowNumber,
                Path = Path,
                ProcessingMethodFile = ProcessingMethodFile,
                SampleType = SampleType,
                SampleVolume = SampleVolume,
                SampleWeight = SampleWeight,
                UserText = UserText
            };
        }
    }
}
