// Stand-in for the instrument vendor's data SDK (XtractResult): one deisotoped mass with its charge states, written from its callers.
using System;
using System.Collections.Generic;

namespace ThermoFisher.CommonCore.XtractResult
{
    [Serializable]
    public class ResultGroup
    {
        public ResultGroup()
        {
            Items = new List<ResultMatch>();
        }

        public double MonoisotopicMass { get; set; }

        public double AveragineMass { get; set; }

        public double SumIntensity { get; set; }

        public List<ResultMatch> Items { get; set; }
    }
}
