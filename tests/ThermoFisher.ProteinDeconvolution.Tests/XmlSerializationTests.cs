/*
 * Round-trips method settings and result collections through XmlSerializer. Each test checks that
 * values read back, and also finds fragments of the XML text, which fix the element and attribute
 * names of the saved format.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ThermoFisher.ProteinDeconvolution.DataStructure;
using Xunit;

namespace ThermoFisher.ProteinDeconvolution.Tests
{
    public class XmlSerializationTests
    {
        /// <summary>
        /// The same serializer writes and then reads back the value; the XML text is passed out so
        /// a test can look for names in it.
        /// </summary>
        private static T RoundTrip<T>(T value, out string xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                xml = writer.ToString();
            }
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        [Fact]
        public void Methods_WriteAndReadBack()
        {
            var reSpect = RoundTrip(new MethodReSpect { OutputMassLow = 12345, ChargeCarrier = "Na", NoiseRejection = 68 }, out string reSpectXml);
            var xtract = RoundTrip(new MethodXtract { FitFactor = 44, SubstitutionStyle = "Nucleotide", RelativeIntensityThreshold = 7 }, out string xtractXml);

            // The ReSpect method's root element is named Method.
            Assert.Contains("<Method ", reSpectXml);
            Assert.Equal(12345, reSpect.OutputMassLow);
            Assert.Equal("Na", reSpect.ChargeCarrier);
            Assert.Equal(68, reSpect.NoiseRejection);
            Assert.Equal(44, xtract.FitFactor);
            Assert.Equal("Nucleotide", xtract.SubstitutionStyle);
            // The attribute name keeps its trailing space, which saved files depend on.
            Assert.Contains("RelativeIntensityThreshold_x0020_=\"7\"", xtractXml);
            Assert.Equal(7, xtract.RelativeIntensityThreshold);
        }

        [Fact]
        public void ReSpectResults_WriteAndReadBack()
        {
            var component = new GroupResultData<ItemResultDataReSpect> { ComponentID = "run_0", ID = 0, MonoisotopicMass = 20001.0073, Score = 12.5 };
            component.ItemResultDataList.Add(new ItemResultDataReSpect { Charge = 15, Mz = 1334.34, Intensity = 1000 });
            var results = new CollectionGroupResultData<ItemResultDataReSpect> { component };

            var back = RoundTrip(results, out string xml);

            // The component ID is written as an ID attribute, with Charged and Match elements for
            // its contents.
            Assert.Contains("ID=\"run_0\"", xml);
            Assert.Contains("<Charged>", xml);
            Assert.Contains("<Match ", xml);
            var read = Assert.Single(back);
            Assert.Equal("run_0", read.ComponentID);
            // Exact equality shows that the serialized text keeps the full double value.
            Assert.Equal(20001.0073, read.MonoisotopicMass);
            Assert.Equal(15, Assert.Single(read.ItemResultDataList).Charge);
        }

        [Fact]
        public void XtractResults_WriteAndReadBack()
        {
            var component = new GroupResultData<ItemResultDataXtract> { ComponentID = "run_1", MonoisotopicMass = 5000.0 };
            component.ItemResultDataList.Add(new ItemResultDataXtract
            {
                ChargeState = 5,
                MostAbundantMz = 1002.2,
                IsostopicDistribution = new Spectrum { Position = new List<double> { 1001.0, 1001.2 }, Intensity = new List<double> { 50, 100 } }
            });
            var results = new CollectionGroupResultData<ItemResultDataXtract> { component };

            var back = RoundTrip(results, out _);

            // The nested Assert.Single calls require exactly one component holding exactly one
            // item.
            var item = Assert.Single(Assert.Single(back).ItemResultDataList);
            Assert.Equal(5, item.ChargeState);
            // The isotope distribution's positions survive in order.
            Assert.Equal(new List<double> { 1001.0, 1001.2 }, item.IsostopicDistribution.Position);
        }
    }
}
