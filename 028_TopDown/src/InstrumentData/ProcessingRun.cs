using System;
using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// One run of a processing step (target creation, search, ...) over data files of a project
    /// </summary>
    public class ProcessingRun
    {
        public ProcessingRun()
        {
            Created = DateTime.Now;
            DecoyAggregates = new DecoyAggregates();
            DataFileMappings = new List<ProcessingRunDataFileMapping>();
            ParameterSets = new List<ParameterSet>();
        }

        public virtual int Id { get; set; }

        /// <summary>
        /// Full name of the processing interface that made the run
        /// </summary>
        public virtual string ProcessingType { get; set; }

        public virtual string Description { get; set; }

        public virtual ProcessingRunStatus Status { get; set; }

        public virtual string ErrorMessage { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual string CreatedBy { get; set; }

        public virtual string Host { get; set; }

        public virtual double TotalRunTime { get; set; }

        public virtual DecoyAggregates DecoyAggregates { get; set; }

        public virtual IList<ProcessingRunDataFileMapping> DataFileMappings { get; set; }

        public virtual IList<ParameterSet> ParameterSets { get; set; }
    }
}
