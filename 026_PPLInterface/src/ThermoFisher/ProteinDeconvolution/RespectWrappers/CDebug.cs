/*
 * Dumps an array of values, peak items or mass peaks to a text file in a fixed directory, one row
 * per element. The two peak kinds get a tab-separated header row.
 */
using System.IO;
using PPL_Interface;

namespace ThermoFisher.ProteinDeconvolution.RespectWrappers
{
    public class CDebug
    {
        public void OutputArray(string name, float[] data, int count)
        {
            // StreamWriter overwrites any existing file of that name. The using block flushes and
            // closes the file even if a write throws.
            using (StreamWriter file = new StreamWriter("C:\\g_root\\projects\\_archive\\" + name))
            {
                int i = 0;
                // The loop is bounded by count, not data.Length, so a count above the length
                // throws IndexOutOfRangeException after the earlier rows are written.
                for (i = 0; i < count; i++)
                {
                    file.WriteLine("{0}", data[i]);
                }
            }
            return;
        }
        public void OutputPeaks(string name,PPL_PEAK_ITEM[] peaks,int count)
        {
            using (StreamWriter file = new StreamWriter("C:\\g_root\\projects\\_archive\\" + name))
            {
                file.WriteLine("n\tPos\tInt\tPErr\tIErr");
                int i = 0;
                for (i = 0; i < count; i++)
                {
                    PPL_PEAK_ITEM p = peaks[i];
                    // Only position, intensity and their two errors are written; RelInt and pwr
                    // are left out.
                    file.WriteLine("{0}\t{1}\t{2}\t{3}\t{4}", i, p.Position, p.Intensity,p.PosErr,p.IntErr);
                }
            }
            return;
        }
        public void OutputMasses(string name, MASS_PEAK[] peaks, int count)
        {
            using (StreamWriter file = new StreamWriter("C:\\g_root\\projects\\_archive\\" + name))
            {
                file.WriteLine("n\tMass\tIntensity\tMass Error");
                for (int i = 0; i < count; i++ )
                {
                    MASS_PEAK p = peaks[i];
                    // Columns follow the header order of mass, intensity, then mass error,
                    // although MASS_PEAK stores dm before i.
                    file.WriteLine("{0}\t{1}\t{2}\t{3}", i, p.m, p.i, p.dm);
                }
            }
            return;
        }
    }
}
