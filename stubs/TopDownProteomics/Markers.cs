// Stand-in for the TopDownProteomics library (outside proteomics library, not served here): written from its callers in this tree.
// Namespaces the tree imports with a using directive but takes no type from: each holds one internal marker so
// that the using resolves; nothing in them is called.
namespace TopDownProteomics.Tools { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Proforma { internal static class NamespaceMarker {} }
namespace TopDownProteomics.IO.Fasta { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Digestion { internal static class NamespaceMarker {} }
namespace TopDownProteomics.TopDownSearch { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Processing { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Search.FragmentMatching.TD { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Proteomics.PtmListLoaders { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Proteomics.ProteinModification { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Proteomics.PTMs { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Proteomics.Digestion { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Objects { internal static class NamespaceMarker {} }
namespace TopDownProteomics.IO.Serialization { internal static class NamespaceMarker {} }
namespace TopDownProteomics.IO.PSM { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Extensions { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Data { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Basic { internal static class NamespaceMarker {} }
namespace TopDownProteomics.AminoAcidPolymer { internal static class NamespaceMarker {} }
namespace TopDownProteomics.Algorithms { internal static class NamespaceMarker {} }
