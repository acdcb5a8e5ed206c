using System.Collections.Generic;

namespace TopDown.Deconvolution
{
    /// <summary>
    /// Lists of known low-mass ion m/z values, with one list for monoisotopic and one for average
    /// masses.
    /// </summary>
    public static class FilterIons
    {
        /// <summary>
        /// The Mono and Aver immonium lists have the same length and the same order, so the same
        /// index in each refers to the same ion.
        /// </summary>
        public static readonly List<double> ImmoniumIonsMono = new List<double> { 30.03438, 44.05003, 60.04494, 70.06568, 72.08133, 74.06059,
                 76.0221, 133.0436, 134.0276, 147.0772, 86.09698, 87.05584,
                 88.03986, 101.0715, 101.1079, 84.08136, 102.0555, 104.0534,
                 120.0483, 110.0718, 120.0813, 129.1140, 136.0762, 159.0922}; // L or I, K, H+, Q, Y, C
        public static readonly List<double> ImmoniumIonsAver = new List<double> { 30.0495, 44.0764, 60.0758, 70.1143, 72.1301, 74.1027,
                 76.1424, 133.1943, 134.1791, 147.154, 86.157, 87.1015,
                 88.0862, 101.1283, 101.1717, 84.1411, 102.1131, 104.1961,
                 120.1955, 110.1387, 120.1741, 129.1852, 136.1735, 159.2108}; // L or I, K, H+, Q, Y, C
        // Calculated reporter ion m/z list.
        // 6-plex TMT in CID paper DOI: 10.1158/1535-7163.MCT-13-0913
        public static readonly List<double> TMTCID_Mono = new List<double> { 126.127725, 127.131079, 128.134433, 129.137787, 130.141141, 131.138176 }; 
        public static readonly List<double> TMTCID_Aver = new List<double> { 126.2193, 127.212, 128.2046, 129.1973, 130.19, 131.1834 };

        // 4-plex TMT in ETD paper DOI: 10.1039/c3an02037a - this contains both DOI: 10.1038/embor.2011.146 and DOI: 10.1074/mcp.M111.012054
        public static readonly List<double> TMTETD_Mono = new List<double> { 114.127725, 116.134433, 118.141141, 119.138176 };
        public static readonly List<double> TMTETD_Aver = new List<double> { 114.2086, 116.1939, 118.1417, 119.1727 };

        public static readonly List<double> iTraq_CID_Mono = new List<double> { 113.107324, 114.110679, 115.107714, 116.111069, 117.114424, 118.111459, 119.114814, 121.121523 };
        /// <summary>
        /// This average-mass list has seven entries while its monoisotopic partner has eight, so
        /// indexes do not line up between the two.
        /// </summary>
        public static readonly List<double> iTraq_CID_Aver = new List<double> { 113.1803, 114.1729, 115.1662, 117.1516, 118.1451, 119.1377, 121.123 };
        public static readonly List<double> iTraq_ETD_Mono = new List<double> { 101.10732, 102.10436, 104.11107, 106.11146, 108.11817 };
        public static readonly List<double> iTraq_ETD_Aver = new List<double> { 101.1717, 102.165, 104.1508, 106.1356, 108.1204 };
    }
}
