// Stand-in for the instrument vendor's CommonCore data SDK (sequence files).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader
{
    /// <summary>A sequence file: a list of sample rows.</summary>
    internal class SequenceFile : ISequenceFileWriter
    {
        private readonly string _fileName;

        public SequenceFile(string fileName, bool load)
        {
            _fileName = fileName;
            if (!load)
            {
                Samples = new List<SampleInformation>();
                return;
            }
            try
            {
                Samples = RawFileFormat.ReadSampleList(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidDataException || e is ArgumentException)
            {
                IsError = true;
                FileError = e.Message;
            }
        }

        public IList<SampleInformation> Samples { get; }
        public bool IsError { get; private set; }
        public string FileError { get; private set; }

        public bool Save()
        {
            try
            {
                RawFileFormat.WriteSampleList(_fileName, Samples ?? new List<SampleInformation>());
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                IsError = true;
                FileError = e.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
