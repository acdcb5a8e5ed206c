/*
 * Reads one stored spectrum back by id. It takes the peak data type from the spectrum row, using
 * the given default when that column is null. It then attaches every data-array row stored under
 * the same spectrum id.
 */
using SQLite;
using TopDown.Dto;
using TopDown.MassSpectrometry;

namespace TopDown.Reporting
{
    public class SQLiteBinarySpectrumReader
    {
        public SQLiteBinarySpectrumReader(SQLiteConnection conn)
        {
            _conn = conn;
        }
        public IBinarySpectrum GetBinarySpectrum(int id, PeakDataType defaultIfMissing = PeakDataType.Centroid)
        {
            var spectrumDto = _conn.Table<SpectrumDto>().FirstOrDefault(x => x.Id == id);

            var spectrum = new BinarySpectrum
            {
                PeakDataType = spectrumDto.PeakDataType ?? defaultIfMissing
            };

            // No ordering is applied, so arrays are added in whatever order the query returns
            // them.
            var dataArrays = _conn.Table<SpectrumDataArrayDto>().Where(x => x.SpectrumId == id);

            foreach (var dataArray in dataArrays)
                spectrum.DataArrays.Add(dataArray);

            return spectrum;
        }

        private SQLiteConnection _conn;
    }
}
