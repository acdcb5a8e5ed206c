/*
 * Loads a two-column text spectrum into the public x and y arrays, one point per line, and returns
 * the point count.
 */
using System;
using System.IO;
using System.Globalization;

namespace ThermoFisher.ProteinDeconvolution.RespectWrappers
{
    public class CReadData
    {
        public float[] x;
        public float[] y;

        public CReadData()
        {
            return;
        }
        public int ReadData(string fname)
        {
            // reads a spectrum in simple xvalue, yvalue format
            // returns the number of points
            int nLines = 0;
            string[] aData = File.ReadAllLines(fname);
            nLines = aData.GetLength(0);
            // An empty file returns 0 and leaves x and y as they were.
            if (nLines == 0)
            {
                Console.WriteLine("No data");
                return 0;
            }
            x = new float[nLines];
            y = new float[nLines];
            for (int i = 0; i < nLines; i++)
            {
                string sItem = aData[i];
                // The separator is the first comma, else the first space, else the first tab. An
                // iPos below 1 means the character was not found or was at the start, so "1.5 200"
                // falls through to the space.
                int iPos = sItem.IndexOf(','); // assume comma separated
                if (iPos < 1)
                    iPos = sItem.IndexOf(' '); // try space separated
                if (iPos < 1)
                    iPos = sItem.IndexOf('\t');
                // Numbers are parsed with the invariant culture, so a dot is the decimal mark. A
                // line with no separator after its first character keeps iPos at -1 or 0, and the
                // parse or the Substring throws.
                x[i] = Convert.ToSingle(sItem.Substring(0, iPos), CultureInfo.InvariantCulture);
                y[i] = Convert.ToSingle(sItem.Substring(iPos + 1), CultureInfo.InvariantCulture);
            }
            return nLines;
        }
    }
}
