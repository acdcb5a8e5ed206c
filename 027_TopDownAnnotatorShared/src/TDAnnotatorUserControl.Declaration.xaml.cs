using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Runtime.Intrinsics.Arm;
using System.Windows;
using System.Windows.Controls;
using TopDown.Search;
using TopDownProteomics.IO.Uniprot;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using Syncfusion.UI.Xaml.Grid;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Digestion;
using TopDownProteomics.Proforma;
using System.Text.Json;
using System.Security.Policy;
using UniProtModificationId = TopDownProteomics.IO.Uniprot.UniProtModificationId;
using TopDownProteomics.Search.FragmentMatching.TD;
using System.Security.Cryptography;
using TopDown.IO.UniProt;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
    }
}
