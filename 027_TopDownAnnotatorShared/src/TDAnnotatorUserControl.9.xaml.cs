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
using TopDown.Proforma;
using TopDown.Proteomics;
using TopDown.Proteomics.Digestion;
using TopDown.Resources.Formatters.Json;
using TopDown.Resources.FragmentMap;
using Syncfusion.UI.Xaml.Grid;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Digestion;
using TopDownProteomics.Proforma;
using System.Text.Json;
using TopDown.Search.Score;
using System.Security.Policy;
using TopDown.Search.Annotate;
using UniProtModificationId = TopDownProteomics.IO.Uniprot.UniProtModificationId;
using TopDownProteomics.Search.FragmentMatching.TD;
using System.Security.Cryptography;
using TopDown.Interfaces.Extended;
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
