// Stand-in for the instrument vendor's CommonCore data SDK (raw-file writer).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;

namespace ThermoFisher.CommonCore.RawFileReader.Writers
{
    /// <summary>Writes the file-level parts of a raw file of the stand-in's format.</summary>
    internal class RawFileWriter : IRawFileWriter
    {
        private RawFileSessions.Session _session;

        public RawFileWriter(string fileName, bool permitRenaming)
        {
            try
            {
                string path = Path.GetFullPath(fileName);
                if (File.Exists(path) || RawFileSessions.IsOpen(path))
                {
                    if (!permitRenaming)
                    {
                        Fail("The raw file already exists: " + path);
                        RawFileName = path;
                        return;
                    }
                    string stem = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                    string ext = Path.GetExtension(path);
                    int n = 1;
                    while (File.Exists(stem + "_" + n + ext) || RawFileSessions.IsOpen(stem + "_" + n + ext)) n++;
                    path = stem + "_" + n + ext;
                }
                RawFileName = path;
                var model = new RawFileModel();
                model.Header.CreationDate = DateTime.Now;
                model.Header.ModifiedDate = model.Header.CreationDate;
                model.Header.WhoCreatedId = Environment.UserName;
                model.Header.WhoModifiedId = Environment.UserName;
                model.Sample.RawFileName = path;
                _session = RawFileSessions.Attach(path, model);
                RawFileSessions.Save(_session);
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
        }

        public string RawFileName { get; private set; }
        public bool IsError { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool UpdateFileHeader(FileHeader fileHeader)
        {
            return Do(m => m.Header = new FileHeader
            {
                CreationDate = fileHeader.CreationDate, ModifiedDate = fileHeader.ModifiedDate, FileType = fileHeader.FileType,
                Revision = fileHeader.Revision, WhoCreatedId = fileHeader.WhoCreatedId ?? string.Empty,
                WhoModifiedId = fileHeader.WhoModifiedId ?? string.Empty, FileDescription = fileHeader.FileDescription ?? string.Empty
            });
        }

        public bool UpdateSequenceRow(SampleInformation sampleInformation)
        {
            return Do(m => m.Sample = sampleInformation.DeepClone());
        }

        public bool UpdateUserLabels(string[] userLabels)
        {
            return Do(m => m.UserLabels = userLabels == null ? m.UserLabels : (string[])userLabels.Clone());
        }

        /// <summary>
        /// Reads the method text file. A text made by ExportInstrumentMethod ("Instrument: name" lines opening each
        /// instrument's part) is split by instrument; any other text is the first instrument's method.
        /// </summary>
        public bool StoreInstrumentMethod(string methodFilePath, string[] instrumentNames, string[] instrumentFriendlyNames, bool replace)
        {
            if (!File.Exists(methodFilePath))
            {
                ErrorMessage = "Method file not found: " + methodFilePath;
                return false;
            }
            var sections = InstrumentMethodText.Split(File.ReadAllText(methodFilePath));
            return Do(m =>
            {
                if (replace) m.Methods.Clear();
                int count = Math.Max(sections.Count, instrumentNames == null ? 0 : instrumentNames.Length);
                for (int i = 0; i < count; i++)
                {
                    string name = instrumentNames != null && i < instrumentNames.Length ? instrumentNames[i] : (i < sections.Count ? sections[i].Key : "Instrument " + (i + 1));
                    string text = sections.FirstOrDefault(s => s.Key == name).Value ?? (i < sections.Count ? sections[i].Value : string.Empty);
                    m.Methods.Add(new MethodEntry
                    {
                        Name = name ?? string.Empty,
                        FriendlyName = instrumentFriendlyNames != null && i < instrumentFriendlyNames.Length ? instrumentFriendlyNames[i] : name,
                        Text = text
                    });
                }
            });
        }

        public bool RefreshViewOfFile()
        {
            return !IsError && _session != null;
        }

        public bool SaveRawFile(bool partFileSave)
        {
            if (IsError || _session == null) return false;
            try
            {
                lock (_session)
                {
                    _session.Model.InAcquisition = partFileSave;
                }
                RawFileSessions.Save(_session);
                return true;
            }
            catch (Exception e)
            {
                Fail(e.Message);
                return false;
            }
        }

        public void Dispose()
        {
            if (_session != null)
            {
                RawFileSessions.Detach(_session);
                _session = null;
            }
        }

        private bool Do(Action<RawFileModel> change)
        {
            if (IsError || _session == null) return false;
            lock (_session)
            {
                change(_session.Model);
            }
            return true;
        }

        private void Fail(string message)
        {
            IsError = true;
            ErrorMessage = message;
        }
    }
}
