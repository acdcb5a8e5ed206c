/*
 * Protected helpers that a subclass calls to write parts of an mzML document through an
 * XmlTextWriter it owns. WriteXmlHeader opens the root element and writes the cvList, and leaves
 * the root open for the caller to fill and close. Every other section method closes each element
 * it opens, so they can be called one after another inside the open root. The binary helpers pack
 * number arrays into little-endian bytes and then into Base64 text; the ConvertTo* readers do the
 * reverse. The ExtractValue helpers pull text out of raw lines, and the contact properties feed
 * AddContactSection.
 */
namespace ThermoFisher.PSIFile
{
    using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;
	using System.Xml.Serialization;
	using ThermoFisher.CommonCore.Data.Business;
	using ThermoFisher.UnifiedSearchFile;
	using ThermoFisher.CommonCore.RawFileReader;

	/// <summary>
	/// Base class for the XML creation.
	/// </summary>
	public class FileBase     
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="FileBase"/> class.
		/// </summary>
		public FileBase()
		{
			// Each contact property starts as an empty string, so AddContactSection writes empty
			// value attributes for any property the caller never sets.
			this.Address = String.Empty;
			this.EMail = String.Empty;
			this.LSId = String.Empty;
			this.Organization = String.Empty;
			this.Sample = String.Empty;
			this.Url = String.Empty;
			this.UserName = String.Empty;
		}


		public string Address
		{
			get; set; //Return or sets the address property for an XML file(output)
		}

		public string EMail
		{
			get; set;
		}

		public string LSId
		{
			get; set; // Returns or sets the to the LSid, an identifier used within Life Sciences World to uniquely identify data.
		}

		public string Organization
		{
			get; set; // returns or sets the Company not the experimenter
		}

		public string Sample
		{
			get; set; //the sample that the instrument process 
		}

		public string Url
		{
			get; set; //the associated Url for file
		}

		public string UserName
		{
			get; set; // the name of the experimenter.
		}

		/// <summary>
		/// Writes one binaryDataArray for charges stored as 32-bit integers. points is the number
		/// of values and length is passed through as encodedLength. dataProcessingRef points at the
		/// id that AddDataProcessingXcaliburSection writes, so that section should be in the same
		/// document.
		/// </summary>
		protected void AddChargeBinarySection(XmlTextWriter file, int points, int length,
    string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000519", "32-bit integer", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1000516", "charge array", String.Empty, "MS",
     "MS:1000513", "binary data array");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}

		/// <summary>
		/// Writes one cvParam for each contact property; the element ends up holding five cvParams.
		/// </summary>
		protected void AddContactSection(XmlTextWriter file)
		{
			file.WriteStartElement("contact");
			this.AddCvParam(file, "MS", "MS:1000586", "contact name", this.UserName);
			this.AddCvParam(file, "MS", "MS:1000587", "contact address", this.Address);
			this.AddCvParam(file, "MS", "MS:1000588", "contact URL", this.Url);
			this.AddCvParam(file, "MS", "MS:1000589", "contact email", this.EMail);
			this.AddCvParam(file, "MS", "MS:1000590", "contact affiliation", this.Organization);
			file.WriteEndElement();
		}

		/// <summary>
		/// The value attribute is always written, even when it is empty. cvRef should be "MS" or
		/// "UO", the two cv ids that WriteXmlHeader declares.
		/// </summary>
		protected void AddCvParam(XmlTextWriter file, string reference, string accession,
			string name, string value = "")
		{
			file.WriteStartElement("cvParam");
			file.WriteAttributeString("cvRef", reference);
			file.WriteAttributeString("accession", accession);
			file.WriteAttributeString("name", name);
			file.WriteAttributeString("value", value);
			file.WriteEndElement();
		}

		/// <summary>
		/// Each dataProcessing helper writes one dataProcessing element holding a single
		/// processingMethod. order is the number the caller gives it, and the id string is what
		/// dataProcessingRef attributes elsewhere point at.
		/// </summary>
		protected void AddDataProcessingBioworksSection(XmlTextWriter file, int order)
		{
			file.WriteStartElement("dataProcessing");
			file.WriteAttributeString("id", "BioworksProcessing");
			file.WriteStartElement("processingMethod");
			file.WriteAttributeString("order", order.ToString());
			file.WriteAttributeString("softwareRef", "Bioworks");
			this.AddCvParam(file, "MS", "MS:1000034", "charge deconvolution", "");
			file.WriteEndElement();
			file.WriteEndElement();
		}

		protected void AddDataProcessingPsiFileSection(XmlTextWriter file, int order)
		{
			file.WriteStartElement("dataProcessing");
			file.WriteAttributeString("id", "CreatePSIFileProcessing");
			file.WriteStartElement("processingMethod");
			file.WriteAttributeString("order", order.ToString());
			file.WriteAttributeString("softwareRef", "Bioworks");
			this.AddCvParam(file, "MS", "MS:1000544", "Conversion to mzML", "");
			file.WriteEndElement();
			file.WriteEndElement();
		}

		protected void AddDataProcessingXcaliburSection(XmlTextWriter file, int order)
		{
			file.WriteStartElement("dataProcessing");
			file.WriteAttributeString("id", "XcaliburProcessing");
			file.WriteStartElement("processingMethod");
			file.WriteAttributeString("order", order.ToString());
			file.WriteAttributeString("softwareRef", "Bioworks");
			this.AddCvParam(file, "MS", "MS:1000033", "deisotoping", "");
			this.AddCvParam(file, "MS", "MS:1000034", "charge deconvolution", "");
			this.AddCvParam(file, "MS", "MS:1000035", "peak picking", "");
			file.WriteEndElement();
			file.WriteEndElement();
		}

		/// <summary>
		/// Same as AddCvParam, plus three unit attributes, which must name a cv id declared in the
		/// header ("MS" or "UO").
		/// </summary>
		protected void AddExtendedCvParam(XmlTextWriter file, string reference, string accession,
	string name, string value, string unitCv, string unitAccession, string unitName)
		{
			file.WriteStartElement("cvParam");
			file.WriteAttributeString("cvRef", reference);
			file.WriteAttributeString("accession", accession);
			file.WriteAttributeString("name", name);
			file.WriteAttributeString("value", value);
			file.WriteAttributeString("unitCvRef", unitCv);
			file.WriteAttributeString("unitAccession", unitAccession);
			file.WriteAttributeString("unitName", unitName);
			file.WriteEndElement();
		}
		/// <summary>
		/// The intensity, noise, mass and resolution sections differ from one another only in the
		/// accession and unit cvParam. Their data is declared as 64-bit float, which matches the
		/// double[] overload of ConvertToBase64String.
		/// </summary>
		protected void AddIntensityBinarySection(XmlTextWriter file, int points, int length, string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000523", "64-bit float", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1000515", "intensity array", String.Empty, "MS",
			 "MS:1000131", "number of counts");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}

		protected void AddNoiseBinarySection(XmlTextWriter file, int points, int length, string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000523", "64-bit float", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1000517", "signal to noise array", String.Empty, "MS",
			 "MS:1000513", "binary data array");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}

		protected void AddMassBinarySection(XmlTextWriter file, int points, int length, string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000523", "64-bit float", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1000514", "m/z array", String.Empty, "MS",
			 "MS:1000040", "m/z");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}

		/// <summary>
		/// Writes a precursor holding one selectedIon and an activation element. Two
		/// WriteEndElement calls close selectedIon and selectedIonList; the last two close
		/// activation and precursor.
		/// </summary>
		protected void AddPrecursorSection(
			XmlTextWriter file, double mass, double energy, List<int> listCharges, string methodAccession,
			string method)
		{
			file.WriteStartElement("precursor");
			file.WriteStartElement("selectedIonList");
			file.WriteAttributeString("count", "1");
			file.WriteStartElement("selectedIon");
			// Formatted with six decimals in the invariant culture, so 445.12 becomes "445.120000"
			// under any locale.
			this.AddExtendedCvParam(
				file, "MS", "MS:1000744", "selected ion m/z", mass.ToString("F6", System.Globalization.CultureInfo.InvariantCulture), "MS", "MS:1000040", "m/z");

			// Each charge becomes its own charge state cvParam. An empty list writes none, and
			// selectedIonList still reports count 1, because that count refers to ions, not
			// charges.
			foreach (int charge in listCharges)
			{
				this.AddCvParam(file, "MS", "MS:1000041", "charge state", charge.ToString());
			}
			file.WriteEndElement();
			file.WriteEndElement();

			file.WriteStartElement("activation");
			// The caller's accession and name pair names the activation type, with an empty value.
			this.AddCvParam(file, "MS", methodAccession, method, "");
			// The energy is formatted with two decimals in the invariant culture, so 35 becomes
			// "35.00".
			this.AddExtendedCvParam(
				file, "MS", "MS:1000045", "collision energy", "" + energy.ToString("F2", System.Globalization.CultureInfo.InvariantCulture), "UO",
				"UO:0000266", "electronvolt");
			file.WriteEndElement();
			file.WriteEndElement();
		}

		protected void AddResolutionBinarySection(XmlTextWriter file, int points, int length, string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000523", "64-bit float", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1002529", "resolution array", String.Empty, "MS",
			 "MS:1000513", "binary data array");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}
		protected void AddSampleSection(XmlTextWriter file, string sampleName, string sampleId)
		{
			file.WriteStartElement("sampleList");
			file.WriteAttributeString("count", "1");
			file.WriteStartElement("sample");
			file.WriteAttributeString("id", sampleId);
			file.WriteAttributeString("name", sampleName);
			file.WriteEndElement();
			file.WriteEndElement();
		}

		/// <summary>
		/// Same as the other overload, plus a type attribute holding the name of the SampleType
		/// value.
		/// </summary>
		protected void AddSampleSection(XmlTextWriter file, SampleInformation sample)
		{
			file.WriteStartElement("sampleList");
			file.WriteAttributeString("count", "1");
			file.WriteStartElement("sample");
			file.WriteAttributeString("id", sample.SampleId);
			file.WriteAttributeString("name", sample.SampleName);
			file.WriteAttributeString("type", sample.SampleType.ToString());
			file.WriteEndElement();
			file.WriteEndElement();
		}

		protected void AddSoftwareSection(XmlTextWriter file)
		{
			file.WriteStartElement("softwareList");
			file.WriteAttributeString("count", "2");
			file.WriteStartElement("software");
			file.WriteAttributeString("id", "Xcalibur");
			file.WriteAttributeString("version", this.GetXcaliburVersion());
			this.AddCvParam(file, "MS", "MS:1000532", "Xcalibur", "");
			file.WriteEndElement();
			file.WriteStartElement("software");
			file.WriteAttributeString("id", "Bioworks");
			file.WriteAttributeString("version", this.GetXcaliburVersion());
			this.AddCvParam(file, "MS", "MS:1000533", "Bioworks", "");
			file.WriteEndElement();
			file.WriteEndElement();
		}

		/// <summary>
		/// Writes sample details and five user text values. UserText is read at indexes 0 to 4, so
		/// it needs at least five entries.
		/// </summary>
		protected void AddThermoScientficSection(XmlTextWriter file, SampleInformation sample)
		{
			file.WriteStartElement("ThermoScientificParameters");
			file.WriteAttributeString("count", "2");
			file.WriteStartElement("sample");
			file.WriteAttributeString("id", sample.SampleId);
			file.WriteAttributeString("vial", sample.Vial);
			// The injection volume is formatted with two decimals in the invariant culture, so 2
			// becomes "2.00".
			file.WriteAttributeString("volume", sample.InjectionVolume.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
			file.WriteAttributeString("comment", sample.Comment);
			file.WriteAttributeString("path", sample.Path);
			file.WriteEndElement();
			file.WriteStartElement("values");
			file.WriteAttributeString("userText1", sample.UserText[0]);
			file.WriteAttributeString("userText2", sample.UserText[1]);
			file.WriteAttributeString("userText3", sample.UserText[2]);
			file.WriteAttributeString("userText4", sample.UserText[3]);
			file.WriteAttributeString("userText5", sample.UserText[4]);
			file.WriteEndElement();
			file.WriteEndElement();
		}

		/// <summary>
		/// encodedLength here comes from data.Length rather than from the length argument.
		/// </summary>
		protected void AddWavelengthBinarySection(XmlTextWriter file, int points, int length, string data)
		{
			file.WriteStartElement("binaryDataArray");
			file.WriteAttributeString("arrayLength", points.ToString());
			file.WriteAttributeString("encodedLength", data.Length.ToString());
			file.WriteAttributeString("dataProcessingRef", "XcaliburProcessing");
			this.AddCvParam(file, "MS", "MS:1000523", "64-bit float", "");
			this.AddCvParam(file, "MS", "MS:1000576", "no compression", "");
			this.AddExtendedCvParam(file, "MS", "MS:1000617", "wavelength array", String.Empty, "UO",
			 "UO:0000018", "nanometer");
			file.WriteElementString("binary", data);
			file.WriteEndElement();
		}

		/// <summary>
		/// Cuts the name at its first '.'. For example, "run.v2.raw" becomes "run". A name with no
		/// dot, or whose only dot is its first character, comes back unchanged.
		/// </summary>
		protected string BaseFilename(string filename)
		{
			string path = filename;
			int position = path.IndexOf(".");

			if (position > 0)
			{
				path = path.Remove(position);
			}

			return path;
		}

		/// <summary>
		/// Packs each double into 8 little-endian bytes, then applies Base64. For example, 3
		/// doubles give 24 bytes and a 32-character string.
		/// </summary>
		protected static string ConvertToBase64String(double[] array)
		{
			byte[] buffer = ConvertToByte(array);
			return System.Convert.ToBase64String(buffer);
		}

		/// <summary>
		/// Each int takes 4 bytes, so 3 ints give 12 bytes and a 16-character string.
		/// </summary>
		protected static string ConvertToBase64String(int[] array)
		{
			byte[] buffer = ConvertToByte(array);
			return System.Convert.ToBase64String(buffer);
		}

		private static byte[] ConvertToByte(double[] array)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					foreach (double mass in array)
					{
						writer.Write(mass);
					}

					// The bytes are read from the stream inside the using block, before the writer
					// and stream are disposed.
					return stream.ToArray();
				}
			}
		}

		private static byte[] ConvertToByte(int[] array)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					foreach (int mass in array)
					{
						writer.Write(mass);
					}

					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Joins the date and the 24-hour time with "T", with no fraction and no zone.
		/// </summary>
		protected static string ConvertToDate(DateTime date)
		{
			return date.ToString("yyyy-MM-dd") + "T" + date.ToString("HH:mm:ss");
		}

		/// <summary>
		/// Treats seconds as an offset from the Unix epoch. For example, 90 gives the time part
		/// "00:01:30". The result has no zone, so no time zone conversion is applied.
		/// </summary>
		protected static string ConvertToDate(long seconds)
		{
			DateTime time = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(seconds));
			return ConvertToDate(time);
		}

		/// <summary>
		/// Reads exactly points doubles of 8 bytes each from the start of array and ignores any
		/// extra bytes. If there are fewer than points*8 bytes, BinaryReader throws
		/// EndOfStreamException. points of 0 returns an empty array.
		/// </summary>
		protected static double[] ConvertToDouble(byte[] array, int points)
		{
			double[] output = new double[points];

			using (MemoryStream memory = new MemoryStream(array))
			{
				using (BinaryReader reader = new BinaryReader(memory))
				{
					for (int count = 0; count < points; count++)
					{
						output[count] = reader.ReadDouble();
					}
				}
			}

			return output;
		}

		/// <summary>
		/// Same as ConvertToDouble, but with 4-byte floats, so array needs points*4 bytes.
		/// </summary>
		protected static float[] ConvertToFloat(byte[] array, int points)
		{
			float[] output = new float[points];

			using (MemoryStream memory = new MemoryStream(array))
			{
				using (BinaryReader reader = new BinaryReader(memory))
				{
					for (int count = 0; count < points; count++)
					{
						output[count] = reader.ReadSingle();
					}
				}
			}

			return output;
		}

		/// <summary>
		/// Reads 4-byte little-endian ints, so array needs points*4 bytes.
		/// </summary>
		protected static int[] ConvertToInt(byte[] array, int points)
		{
			int[] output = new int[points];

			using (MemoryStream memory = new MemoryStream(array))
			{
				using (BinaryReader reader = new BinaryReader(memory))
				{
					for (int count = 0; count < points; count++)
					{
						output[count] = reader.ReadInt32();
					}
				}
			}

			return output;
		}

		/// <summary>
		/// Only backslashes and spaces are changed. For example, "C:\My Data\run.raw" becomes
		/// "C:/My%20Data/run.raw", and other characters are left as they are.
		/// </summary>
		protected string ConvertToURI(string filename)
		{
			string uri = filename;
			uri = uri.Replace("\\", "/");
			uri = uri.Replace(" ", "%20");
			return uri;
		}

		/// <summary>
		/// Tabs are trimmed only at the two ends, while the binary tags are removed wherever they
		/// appear in the string.
		/// </summary>
		protected string ExtractBinaryData(string buffer)
		{
			string binary = buffer;
			binary = binary.Trim(new char[] { '\t' });
			binary = binary.Replace("<binary>", string.Empty);
			binary = binary.Replace("</binary>", string.Empty);
			return binary;
		}

		/// <summary>
		/// Returns the text after the first occurrence of field, up to the next double quote. It
		/// returns an empty string when field is absent.
		/// </summary>
		protected string ExtractValue(string buffer, string field)
		{
			string value = string.Empty;

			if (buffer.Contains(field))
			{
				// begin is the index just past field. The closing quote is searched from begin+1,
				// so a quote that sits at begin counts as the opening quote.
				int begin = buffer.IndexOf(field) + field.Length;
				int end = buffer.IndexOf("\"", begin + 1);

				if (begin > -1 && end == -1)
				{
					int len = buffer.Length;
					// When no closing quote follows, the rest of the buffer after the character at
					// begin is returned.
					value = buffer.Substring(begin + 1, len - (begin + 1));
				}
				else
				{
					if (end - begin > 0)
					{
						int start = begin + 1;

						// When field already ends with the opening quote, the value starts at
						// begin itself. For example, with field `id="` in `id="abc"`, begin is 4
						// and end is 7, which yields "abc". With field `id=`, begin is 3 and start
						// is 4, which gives the same result.
						if (buffer[begin] != '"')
						{
							start--;
						}

						// Math.Max keeps the length at 1 or more.
						int len = Math.Max(end - start, 1);
						value = buffer.Substring(start, len);
					}
				}
			}

			return value;
		}

		/// <summary>
		/// Returns the text strictly between the first field1 and the first field2. For example,
		/// "&lt;a&gt;12&lt;/a&gt;" with "&lt;a&gt;" and "&lt;/a&gt;" gives begin 3, end 5 and the
		/// result "12". The result is empty if either field is missing or field2 does not come
		/// after field1.
		/// </summary>
		protected string ExtractValue(string buffer, string field1, string field2)
		{
			string value = string.Empty;

			if (buffer.Contains(field1) && buffer.Contains(field2))
			{
				int begin = buffer.IndexOf(field1) + field1.Length;
				int end = buffer.IndexOf(field2);

				if (end - begin > 0)
				{
					value = buffer.Substring(begin, end - begin);
				}
			}

			return value;
		}

        /// <summary>
        /// Returns an empty string, so both version attributes in AddSoftwareSection are empty.
        /// </summary>
        protected string GetXcaliburVersion()
        {
            return string.Empty;
        }

		/// <summary>
		/// Starts the document and opens the mzML root, which is left open for the caller. lsid
		/// becomes the root id. The cvList declares the two cv ids that cvRef and unitCvRef use
		/// throughout.
		/// </summary>
		protected void WriteXmlHeader(XmlTextWriter xmlFile, string lsid)
		{
			xmlFile.WriteStartDocument();
			xmlFile.WriteStartElement("mzML");
			xmlFile.WriteAttributeString("xmlns", "http://psi.hupo.org/ms/mzml");
			xmlFile.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
			xmlFile.WriteAttributeString(
				"xsi:schemaLocation",
								"http://psi.hupo.org/ms/mzml http://psidev.info/files/ms/mzML/xsd/mzML1.1.0_idx.xsd");
			xmlFile.WriteAttributeString("id", lsid);
			xmlFile.WriteAttributeString("version", "1.1.0");
			xmlFile.WriteStartElement("cvList");
			// The count of 2 matches the two cv elements written below, so adding or removing one
			// means changing this count too.
			xmlFile.WriteAttributeString("count", String.Format("{0}", 2));
			xmlFile.WriteStartElement("cv");
			xmlFile.WriteAttributeString("id", "MS");
			xmlFile.WriteAttributeString("fullName", "Proteomics Standards Initiative Mass Spectrometry Ontology");
			xmlFile.WriteAttributeString("version", "4.0.12");
			xmlFile.WriteAttributeString(
				"URI",
				"http://psidev.cvs.sourceforge.net/*checkout*/psidev/psi/psi-ms/mzML/controlledVocabulary/psi-ms.obo");
			xmlFile.WriteEndElement();
			xmlFile.WriteStartElement("cv");
			xmlFile.WriteAttributeString("id", "UO");
			xmlFile.WriteAttributeString("fullName", "Unit Ontology");
			xmlFile.WriteAttributeString("version", "14:07:2009");
			xmlFile.WriteAttributeString(
				"URI",
				"http://obo.cvs.sourceforge.net/*checkout*/obo/obo/ontology/phenotype/unit.obo");
			xmlFile.WriteEndElement();
			xmlFile.WriteEndElement();
		}
	}
}
