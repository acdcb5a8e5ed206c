// Stand-in for the instrument vendor's data SDK (XtractResult): the results of one deisotoping run, written from its callers.
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.XtractResult
{
    public class ResultData
    {
        public ResultData()
        {
            ResultItems = new List<ResultGroup>();
            InputSpectrum = new ResultSpectrum();
            ProfileSpectrum = new ResultSpectrum();
        }

        /// <summary>Masses found, in mass order.</summary>
        public List<ResultGroup> ResultItems { get; set; }

        /// <summary>The peaks the run worked on.</summary>
        public ResultSpectrum InputSpectrum { get; set; }

        /// <summary>The deisotoped spectrum: one peak per mass.</summary>
        public ResultSpectrum ProfileSpectrum { get; set; }

        public void CleanUp()
        {
            ResultItems.Clear();
            InputSpectrum = new ResultSpectrum();
            ProfileSpectrum = new ResultSpectrum();
        }
    }
}
