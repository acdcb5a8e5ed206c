/*
 * Carries up to three groups of results, A, B and C, to handlers that redraw a Venn diagram.
 */
using System;
using System.Collections.Generic;
using TopDown.ResultReport;

namespace TopDown.Viewer.Shared.Tools
{
    public class UpdateVennDiagramEventArgs:EventArgs
    {
        public IEnumerable<GenericResultInfo> ResultSummaryA { get; set; }
        public IEnumerable<GenericResultInfo> ResultSummaryB { get; set; }
        public IEnumerable<GenericResultInfo> ResultSummaryC { get; set; }
    }
}
