/*
 * Plain mutable holders for isoform sequence attributes, gene name collections and reference
 * author names, with property storage only.
 */
using System;
using System.Collections.Generic;

namespace TopDown.IO.UniProt
{
    public class UniProtIsoformSequence
    {
        public string Type { get; set; }
        public string Ref { get; set; }
    }

    public class UniProtXmlGene
    {
        public ICollection<UniProtName> Names { get; set; }
    }

    public class UniProtReferenceAuthor
    {
        public string Name { get; set; }
    }
}
