/*
 * Records an instrument data file and one header row per scan in the database. It returns a map
 * from each scan number to its inserted row Id.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TopDown.Dto;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;

namespace TopDown
{
    public class SQLiteInstrumentDataFileLoader
    {
        private readonly SQLiteConnection _conn;

        public SQLiteInstrumentDataFileLoader(SQLiteConnection conn)
        {
            _conn = conn;
        }

        public async Task<InstrumentDataFileLoadState> LoadInstrumentDataFile(IInstrumentDataFile file, Func<Task<IInstrumentDataFileReader>> createFileReader)
        {
            var fileDto = InstrumentDataFileDto.Wrap(file);
            // The file row is inserted first because its Id is read right after the insert and
            // used as the foreign key for every scan header.
            _conn.Insert(fileDto);

            var state = new InstrumentDataFileLoadState(fileDto.Id);

            IInstrumentDataFileReader fileReader = await createFileReader();

            // A null reader still returns a state with the file Id and an empty mapping.
            if(fileReader != null)
            {
                // Scan numbers run inclusively, so a reader with scans 1 to 3 reads and inserts
                // three headers one after another.
                for (int i = fileReader.FirstScanNumber; i <= fileReader.LastScanNumber; i++)
                {
                    var scan = await fileReader.GetScanInfo(i);

                    var dto = ScanHeaderDto.Wrap(scan, fileDto.Id);
                    _conn.Insert(dto);

                    state.ScanNumberMapping.Add(i, dto.Id);
                }
            }

            return state;
            
        }
    }

    public class InstrumentDataFileLoadState
    {
        public InstrumentDataFileLoadState(int instrumentDataFileId)
        {
            ScanNumberMapping = new Dictionary<int, int>();
            InstrumentDataFileId = instrumentDataFileId;    
        }

        public int InstrumentDataFileId { get; }
        /// <summary>
        /// Keys are scan numbers and values are the Ids of the matching ScanHeaderDto rows.
        /// </summary>
        public Dictionary<int, int> ScanNumberMapping { get; }
    }
}
