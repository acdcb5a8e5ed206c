/*
 * Join row that pairs a scan header id with a spectrum id. There is no primary key, and each
 * column is indexed on its own, so lookups can start from either side.
 */
using SQLite;
using TopDown.Database;

namespace TopDown.Dto
{
    [Table("ScanHeaderToSpectrum")]
    internal class ScanHeaderToSpectrumDto
    {
        public static ScanHeaderToSpectrumDto Wrap(int scanHeaderId, int spectrumId)
        {
            return new ScanHeaderToSpectrumDto()
            {
                ScanHeaderId = scanHeaderId,
                SpectrumId = spectrumId
            };
        }
        
        [Indexed]
        public int ScanHeaderId { get; set; }
        [Indexed]
        public int SpectrumId { get; set; }
    }
}
