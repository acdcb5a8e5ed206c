using FluentNHibernate.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Chemistry;
using TopDown.Database.ProteoformMapping;
using TopDown.InstrumentData;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Search;
using TopDown.MassSpectrometry;
using TopDown.Reporting;
using TopDown.Biochemistry;

// This project is specifically built for NHibernate, and due to the odd coding style of NHibernate, we are going to
// break our code standards.
//
// NHibernate requires property access - this means that getters must be public available and not private.
// NHibernate require virtual methods - this means that all methods must be marked as virtual. Otherwise there will be
// no linkage between the SQL tables and access to the methods.

namespace TopDown.Database.NHibernateEntities
{
    using DetectionType = TopDown.InstrumentData.DetectionType;

    /// <summary>
    /// A database class for elements
    /// </summary>
    class ElementNh
    {
        /// <summary>
        /// A static method that wraps around the creation of an IElement into a ElementNh
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ElementNh Wrap(TopDownProteomics.Chemistry.IElement element)
        {
            // Isotopes are not copied here; they have to be attached separately, because Map
            // depends on them.
            return new ElementNh() { AtomicNumber = element.AtomicNumber, Symbol = element.Symbol, Name = element.Name };
        }

        /// <summary>
        /// Atomic number for the element
        /// </summary>
        public int AtomicNumber { get; set; }

        /// <summary>
        /// Symbol of the element
        /// </summary>
        public string Symbol { get; set; }

        /// <summary>
        /// Name of the element
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Map throws if this is still null, so it has to be filled, by NHibernate or by the
        /// caller, before Map is used.
        /// </summary>
        public IList<IsotopeNh> Isotopes { get; internal set; }

        public TopDownProteomics.Chemistry.Element Map()
        {
            // Each IsotopeNh is passed to the Element directly as an IIsotope, without conversion,
            // so the element keeps the database row objects.
            return new TopDownProteomics.Chemistry.Element(AtomicNumber, Symbol, Name, Isotopes.Cast<TopDownProteomics.Chemistry.IIsotope>().ToList());
        }
    }

    class IsotopeNh : TopDownProteomics.Chemistry.IIsotope
    {
        public static IsotopeNh Wrap(TopDownProteomics.Chemistry.IIsotope isotope, ElementNh element)
        {
            // The element is passed in rather than wrapped here, so every isotope of one element
            // shares the same ElementNh row.
            return new IsotopeNh() { Element = element, Mass = isotope.AtomicMass, Abundance = isotope.RelativeAbundance };
        }

        double TopDownProteomics.Chemistry.IIsotope.AtomicMass => Mass;

        double TopDownProteomics.Chemistry.IIsotope.RelativeAbundance => Abundance;

        /// <summary>
        /// Mass number (nearest whole mass) less the element's protons
        /// </summary>
        int TopDownProteomics.Chemistry.IIsotope.NeutronCount => (int)Math.Round(Mass) - Element.AtomicNumber;

        public int Id { get; set; }

        public ElementNh Element { get; set; }

        public double Mass { get; set; }

        public double Abundance { get; set; }
    }

    class ResultSetNh
    {
        /// <summary>
        /// A static method that wraps around the creation of an IResultSet into a ResultSetNh
        /// </summary>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        public static ResultSetNh Wrap(IResultSet resultSet)
        {
            return new ResultSetNh() { Name = resultSet.Name, IsActive = resultSet.IsActive };
        }

        public int Id { get; set; }

        /// <summary>
        /// The display name for the result set
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Flag if the result set is still active
        /// </summary>
        public bool IsActive { get; set; }
    }

    class MinimalHitWrapperNh
    {
        /// <summary>
        /// Builds a row holding only the id, so other rows can reference an existing hit without
        /// loading it.
        /// </summary>
        public static MinimalHitWrapperNh CreateDummy(int id)
        {
            return new MinimalHitWrapperNh() { Id = id };
        }

        /// <summary>
        /// A static method that wraps around an IMinimalHitWrapper into a MinimalHitWrapperNh
        /// </summary>
        /// <param name="wrapper">A MinimalHitWrapper object from the HeAD algortihm that responds to IMinimalHitWrapper</param>
        /// <param name="resultSet">Result set object to link this results to</param>
        /// <returns></returns>
        public static MinimalHitWrapperNh Wrap(IMinimalHitWrapper wrapper, ResultSetNh resultSet)
        {
            // The data file is wrapped with its existing id, so it stands for a row that already
            // exists rather than a new insert.
            return new MinimalHitWrapperNh()
            {
                ResultSet = resultSet,
                DataFile = DataFileNh.Wrap(wrapper.DataFile),
                ChemicalProteoform = ChemicalProteoformNh.CreateDummyProteoform(wrapper.ChemicalProteoform.Id),
                ScoreForDecoy = wrapper.MinimalHit.ScoreForDecoy,
                ObservedPrecursorMass = wrapper.MinimalHit.ObservedPrecursorMass
            };
        }
        public int Id { get; set; }

        public ResultSetNh ResultSet { get; set; }

        public DataFileNh DataFile { get; set; }

        public ChemicalProteoformNh ChemicalProteoform { get; set; }

        public double ScoreForDecoy { get; set; }

        public double? ObservedPrecursorMass { get; set; }
    }

    class MinimalHitToSpectrumNh
    {
        /// <summary>
        /// A static method that wraps around an MinimalHitWrapperNh into a MinimalHitToSpectrumNh
        /// </summary>
        /// <param name="wrapper">A wrapped MinimalHit wrapper</param>
        /// <param name="spectrumNh">A wrapped spectrum</param>
        /// <returns></returns>
        public static MinimalHitToSpectrumNh Wrap(MinimalHitWrapperNh wrapper, SpectrumNh spectrumNh)
        {
            return new MinimalHitToSpectrumNh() { MinimalHitWrapper = wrapper, Spectrum = spectrumNh };
        }

        public int Id { get; private set; }

        public MinimalHitWrapperNh MinimalHitWrapper { get; set; }

        public SpectrumNh Spectrum { get; set; }
    }

    class ResultParameterNh : IResultParameter
    {
        /// <summary>
        /// A static method that wraps around IResultParameter into a ResultParameterNh
        /// Note that we need additional information about a ResultSet (as this result has already been added to the database)
        /// before we can create this object. Therefore the ResultSet is an extra parameter in this static method.
        /// </summary>
        /// <param name="resultSet"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public static ResultParameterNh Wrap(ResultSetNh resultSet, IResultParameter parameter)
        {
            // Only parameters with a search name are linked to the result set; a parameter whose
            // SearchName is null is stored with no result set.
            return new ResultParameterNh()
            {
                ResultSet = parameter.SearchName != null ? resultSet : null,
                GroupName = parameter.GroupName,
                SearchName = parameter.SearchName,
                Name = parameter.Name,
                Value = parameter.Value
            };
        }

        public int Id { get; private set; }

        public ResultSetNh ResultSet { get; set; }

        public string GroupName { get; private set; }

        public string SearchName { get; private set; }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    class ScoreTypeNh
    {
        /// <summary>
        /// Builds a row holding only the id, so that link rows can reference a score type that is
        /// already stored.
        /// </summary>
        public static ScoreTypeNh CreateDummy(int id)
        {
            return new ScoreTypeNh() { Id = id };
        }

        /// <summary>
        /// A static method that wraps around a IScoreType object to create a ScoreTypeNh object
        /// </summary>
        /// <param name="scoreType"></param>
        /// <returns></returns>
        public static ScoreTypeNh Wrap(IScoreType scoreType)
        {
            return new ScoreTypeNh()
            {
                Name = scoreType.Name,
                Description = scoreType.Description,
                Keyword = scoreType.Keyword,
                Format = scoreType.Format,
                BadValueRange = scoreType.BadValueRange,
                GoodValueRange = scoreType.GoodValueRange,
                IsLogScale = scoreType.IsLogScale,
                ScoreDirection = scoreType.ScoreDirection
            };
        }

        /// <summary>
        /// The id for a ScoreType object
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// The name of the ScoreType object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A description of the ScoreType object
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The keyword for the ScoreType object
        /// </summary>
        public string Keyword { get; set; }

        /// <summary>
        /// The format string to display the ScoreType object
        /// </summary>
        public string Format { get; set; }

        /// <summary>
        /// Value of an unacceptable confidence
        /// </summary>
        public double BadValueRange { get; set; }

        /// <summary>
        /// Value of a completely acceptable confidence
        /// </summary>
        public double GoodValueRange { get; set; }

        /// <summary>
        /// Flag if the score is in log scale or linear scale
        /// </summary>
        public bool IsLogScale { get; set; }

        /// <summary>
        /// The order in which the score should be sorted when ranking the hits
        /// </summary>
        public ScoreDirection ScoreDirection { get; set; }
    }

    class ResultSetToScoreTypeNh
    {
        /// <summary>
        /// A static method that wraps around a ResultSetNh and a IScoreType to create a ResultSetToScoreTypeNh
        /// </summary>
        /// <param name="resultSet"></param>
        /// <param name="scoreType"></param>
        /// <param name="isDefault"></param>
        /// <param name="isVisible"></param>
        /// <returns></returns>
        public static ResultSetToScoreTypeNh Wrap(ResultSetNh resultSet, IScoreType scoreType, bool isDefault, bool isVisible)
        {
            return new ResultSetToScoreTypeNh()
            {
                ResultSet = resultSet,
                ScoreType = ScoreTypeNh.CreateDummy(scoreType.Id),
                IsDefault = isDefault,
                IsVisible = isVisible
            };
        }

        public ResultSetNh ResultSet { get; set; }

        public ScoreTypeNh ScoreType { get; set; }

        public bool IsDefault { get; private set; }

        public bool IsVisible { get; private set; }

        /// <summary>
        /// Serves as a composite key over result set and score type; the flags do not take part, so
        /// one pair can only be linked once.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ResultSetToScoreTypeNh)
            {
                ResultSetToScoreTypeNh pair = obj as ResultSetToScoreTypeNh;

                // Reference equality: two rows match only when they share the same ResultSetNh and
                // ScoreTypeNh instances, and the id-only placeholders are new objects on every
                // call.
                return this.ResultSet == pair.ResultSet && this.ScoreType == pair.ScoreType;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Throws if either side is null, so both references must be set before the row is put
            // in a hashed collection or the session.
            return ResultSet.GetHashCode() ^ ScoreType.GetHashCode();
        }
    }

    class MinimalHitScoreNh
    {
        /// <summary>
        /// A static method that wraps around a MinimalHitWrapperNh, IScoreType and a value to create a MinimalHitScoreNh
        /// </summary>
        /// <param name="wrapper"></param>
        /// <param name="scoreType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static MinimalHitScoreNh Wrap(MinimalHitWrapperNh wrapper, IScoreType scoreType, double value)
        {
            return new MinimalHitScoreNh()
            {
                MinimalHitWrapper = wrapper,
                ScoreType = ScoreTypeNh.CreateDummy(scoreType.Id),
                Value = value
            };
        }

        public MinimalHitWrapperNh MinimalHitWrapper { get; set; }

        public ScoreTypeNh ScoreType { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// The composite identity includes Value, so the same hit and score type with different
        /// values count as different rows.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is MinimalHitScoreNh)
            {
                MinimalHitScoreNh pair = obj as MinimalHitScoreNh;

                return this.MinimalHitWrapper == pair.MinimalHitWrapper && this.ScoreType == pair.ScoreType && this.Value == pair.Value;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Needs MinimalHitWrapper and ScoreType to be non-null, or it throws.
            return MinimalHitWrapper.GetHashCode() ^ ScoreType.GetHashCode() ^ Value.GetHashCode();
        }
    }

    class DecoyScoreNh
    {
        /// <summary>
        /// A static method that wraps around a IDecoyScore and a ResultSetNh to create a DecoyScoreNh object
        /// </summary>
        /// <param name="score"></param>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        public static DecoyScoreNh Wrap(IDecoyScore score, ResultSetNh resultSet)
        {
            return new DecoyScoreNh()
            {
                ResultSet = resultSet,
                AggregationLevel = score.AggregationLevel,
                Score = score.Score
            };
        }

        public int Id { get; set; }

        public ResultSetNh ResultSet { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        public double Score { get; set; }
    }

    class MatchingIonNh
    {
        /// <summary>
        /// A static method that wraps around a IMatchingIon and a MinimalHitWrapperNh to create a MatchingIonNh object
        /// </summary>
        /// <param name="ion"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public static MatchingIonNh Wrap(IMatchingIon ion, MinimalHitWrapperNh wrapper)
        {
            return new MatchingIonNh()
            {
                MinimalHitWrapper = wrapper,
                IonType = ion.IonType as IonType,
                ObservedMz = ion.ObservedMz,
                TheoreticalMz = ion.TheoreticalMz,
                Charge = ion.Charge,
                IonNumber = ion.IonNumber,
                CleavageSiteIndex = ion.CleavageSiteIndex
            };
        }

        public int Id { get; private set; }

        public MinimalHitWrapperNh MinimalHitWrapper { get; set; }

        public IonType IonType { get; set; }

        public double ObservedMz { get; set; }

        public double TheoreticalMz { get; set; }

        public int Charge { get; set; }

        public int IonNumber { get; set; }

        public int CleavageSiteIndex { get; set; }
    }

    class LocalQualitativeConfidenceNh
    {
        /// <summary>
        /// A static method that wraps around a IQualitativeConfidence and a MinimalHitWrapperNh to create a LocalQualitativeConfidenceNh object
        /// </summary>
        /// <param name="confidence"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public static LocalQualitativeConfidenceNh Wrap(IQualitativeConfidence confidence, MinimalHitWrapperNh wrapper)
        {
            return new LocalQualitativeConfidenceNh()
            {
                MinimalHitWrapper = wrapper,
                AggregationLevel = confidence.AggregationLevel,
                ExternalId = confidence.ExternalId,
                Pvalue = confidence.Pvalue,
                Qvalue = confidence.Qvalue
            };
        }

        public int Id { get; set; }

        public MinimalHitWrapperNh MinimalHitWrapper { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        public int ExternalId { get; set; }

        public double? Pvalue { get; set; }

        public double? Qvalue { get; set; }
    }

    class GlobalQualitativeConfidenceNh
    {
        /// <summary>
        /// A static method that wraps around a IQualitativeConfidence and a MinimalHitWrapperNh to create a GlobalQualitativeConfidenceNh object
        /// </summary>
        /// <param name="confidence"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public static GlobalQualitativeConfidenceNh Wrap(IQualitativeConfidence confidence, MinimalHitWrapperNh wrapper)
        {
            return new GlobalQualitativeConfidenceNh()
            {
                MinimalHitWrapper = wrapper,
                AggregationLevel = confidence.AggregationLevel,
                ExternalId = confidence.ExternalId,
                GlobalQvalue = confidence.GlobalQvalue
            };
        }

        public int Id { get; set; }

        public MinimalHitWrapperNh MinimalHitWrapper { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        public int ExternalId { get; set; }

        public double? GlobalQvalue { get; set; }
    }

    /// <summary>
    /// Key and two masses only; the string id and the parameterless constructor let NHibernate
    /// build it from a row.
    /// </summary>
    class CommonMass
    {
        public CommonMass()
        { }

        public CommonMass(string id, double monoisotopicMass, double averageMass)
        {
            this.Id = id;
            this.MonoisotopicMass = monoisotopicMass;
            this.AverageMass = averageMass;
        }

        public string Id { get; set; }

        public double MonoisotopicMass { get; set; }

        public double AverageMass { get; set; }
    }

    class DataFileNh
    {
        /// <summary>
        /// A static method that wraps around a DataFile to create a DataFileNh object
        /// </summary>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        public static DataFileNh Wrap(DataFile dataFile)
        {
            return new DataFileNh()
            {
                Id = dataFile.Id,
                Creator = dataFile.Creator,
                CreationDate = dataFile.CreationDate,
                Name = dataFile.Name,
                Description = dataFile.Description,
                FilePath = dataFile.FilePath,
                Status = dataFile.Status,
                HasError = dataFile.HasError,
                ErrorMessage = dataFile.ErrorMessage,
                CellType = dataFile.CellType
            };
        }

        public int Id { get; set; }

        public string Creator { get; set; }

        public DateTime CreationDate { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        public DataFileStatus Status { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }

        public CellType CellType { get; set; }

        /// <summary>
        /// These collections are left null by Wrap; only NHibernate fills them when loading.
        /// </summary>
        public IList<ProjectCategoryValue> CategoryValues { get; private set; }

        public IList<ScanHeaderNh> ScanHeaders { get; private set; }

        public bool Active { get; set; }
    }

    class ScanHeaderNh
    {
        /// <summary>
        /// A static method that wraps around a ScanHeader and a DataFile to create a ScanHeaderNh object
        /// </summary>
        /// <param name="dataFileNh"></param>
        /// <param name="scanHeader"></param>
        /// <returns></returns>
        public static ScanHeaderNh Wrap(DataFileNh dataFileNh, ScanHeader scanHeader)
        {
            return new ScanHeaderNh()
            {
                Id = scanHeader.Id,
                DataFile = dataFileNh,
                ScanIndex = scanHeader.ScanIndex,
                RetentionTime = scanHeader.RetentionTime,
                DetectionType = scanHeader.DetectionType,
                Level = scanHeader.Level,
                FragmentationMz = scanHeader.FragmentationMz,
                FragmentationMzLowerOffset = scanHeader.FragmentationMzLowerOffset,
                FragmentationMzUpperOffset = scanHeader.FragmentationMzUpperOffset,
                FragmentationMethodId = scanHeader.FragmentationMethodId,
                FragmentationEnergy = scanHeader.FragmentationEnergy,
                FragmentationReactionTime = scanHeader.FragmentationReactionTime
            };
        }

        public int Id { get; set; }

        public DataFileNh DataFile { get; private set; }

        public int ScanIndex { get; set; }

        public double RetentionTime { get; set; }

        public DetectionType DetectionType { get; set; }

        public int Level { get; set; }

        public double FragmentationMz { get; set; }

        public double? FragmentationMzLowerOffset { get; set; }

        public double? FragmentationMzUpperOffset { get; set; }

        public string FragmentationMethodId { get; set; }

        public double FragmentationEnergy { get; set; }

        public double? FragmentationReactionTime { get; set; }
    }

    class ScanHeaderToSpectrumNh
    {
        /// <summary>
        /// A static method that wraps around a IScanHeaderSummary and a SpectrumNh to create a ScanHeaderToSpectrumNh object
        /// </summary>
        /// <param name="scanHeader"></param>
        /// <param name="spectrumNh"></param>
        /// <returns></returns>
        public static ScanHeaderToSpectrumNh Wrap(IScanHeaderSummary scanHeader, SpectrumNh spectrumNh)
        {
            return new ScanHeaderToSpectrumNh()
            {
                ScanHeaderId = scanHeader.Id,
                Spectrum = spectrumNh
            };
        }

        public int Id { get; private set; }

        public int ScanHeaderId { get; set; }

        public SpectrumNh Spectrum { get; set; }
    }

    class SpectrumDataArrayNh
    {
        /// <summary>
        /// A static method that wraps around a SpectrumDataArray and a SpectrumNh to create a SpectrumDataArrayNh object
        /// </summary>
        /// <param name="spectrumNh"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        public static SpectrumDataArrayNh Wrap(SpectrumNh spectrumNh, SpectrumDataArray array)
        {
            return new SpectrumDataArrayNh()
            {
                Spectrum = spectrumNh,
                Data = array.Data,
                BinaryDataType = array.BinaryDataType,
                DataArrayType = array.DataArrayType,
                Compression = array.Compression
            };
        }

        public int Id { get; private set; }

        public SpectrumNh Spectrum { get; private set; }

        public byte[] Data { get; private set; }

        public BinaryDataType BinaryDataType { get; private set; }

        public DataArrayType DataArrayType { get; private set; }

        public Compression Compression { get; private set; }

        /// <summary>
        /// Identity is the spectrum plus the array type, so a spectrum can hold at most one array
        /// of each type; data, encoding and compression are left out of the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SpectrumDataArrayNh)
            {
                SpectrumDataArrayNh pair = obj as SpectrumDataArrayNh;

                return this.Spectrum == pair.Spectrum && this.DataArrayType == pair.DataArrayType;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Throws if Spectrum is null; it has to be set before hashing.
            return Spectrum.GetHashCode() ^ DataArrayType.GetHashCode();
        }
    }

    class SpectrumNh
    {
        /// <summary>
        /// A static method that wraps around a Spectrum to create a SpectrumNh object
        /// </summary>
        /// <param name="spectrum"></param>
        /// <returns></returns>
        public static SpectrumNh Wrap(Spectrum spectrum, int processingRunId)
        {
            // The spectrum keeps its domain id; ScanHeaders and DataArrays are not filled here and
            // stay null until attached or loaded.
            return new SpectrumNh()
            {
                Id = spectrum.Id,
                ProcessingRunId = processingRunId,
                Level = spectrum.Level,
                FragmentationMethodId = spectrum.FragmentationMethodId,
                DetectionType = spectrum.DetectionType
            };
        }

        public int Id { get; set; }

        public int ProcessingRunId { get; set; }

        public int Level { get; set; }

        public string FragmentationMethodId { get; set; }

        public DetectionType DetectionType { get; set; }

        public System.Collections.Generic.ICollection<ScanHeaderMinimalNh> ScanHeaders { get; set; }

        public System.Collections.Generic.IEnumerable<SpectrumDataArrayNh> DataArrays { get; set; }
    }

    class ScanHeaderMinimalNh : IScanHeaderSummary
    {
        /// <summary>
        /// A static method that wraps around a ScanHeader and a DataFile to create a ScanHeaderMinimalNh object
        /// </summary>
        /// <param name="dataFileNh"></param>
        /// <param name="scanHeader"></param>
        /// <returns></returns>
        public static ScanHeaderMinimalNh Wrap(DataFileNh dataFileNh, ScanHeader scanHeader)
        {
            return new ScanHeaderMinimalNh()
            {
                Id = scanHeader.Id,
                DataFileId = dataFileNh.Id,
                ScanIndex = scanHeader.ScanIndex,
                RetentionTime = scanHeader.RetentionTime,
                DetectionType = scanHeader.DetectionType,
                Level = scanHeader.Level,
                FragmentationMz = scanHeader.FragmentationMz,
                FragmentationMzLowerOffset = scanHeader.FragmentationMzLowerOffset,
                FragmentationMzUpperOffset = scanHeader.FragmentationMzUpperOffset,
                FragmentationMethodId = scanHeader.FragmentationMethodId,
                FragmentationEnergy = scanHeader.FragmentationEnergy,
                FragmentationReactionTime = scanHeader.FragmentationReactionTime
            };
        }

        public int Id { get; set; }

        public int DataFileId { get; private set; }

        public int ScanIndex { get; set; }

        public double RetentionTime { get; set; }

        public DetectionType DetectionType { get; set; }

        public int Level { get; set; }

        public double FragmentationMz { get; set; }

        public double? FragmentationMzLowerOffset { get; set; }

        public double? FragmentationMzUpperOffset { get; set; }

        public string FragmentationMethodId { get; set; }

        public double FragmentationEnergy { get; set; }

        public double? FragmentationReactionTime { get; set; }
    }

    class QualitativeResultNh
    {
        public static QualitativeResultNh Wrap(QualitativeResult result)
        {
            return new QualitativeResultNh()
            {
                AggregationLevel = result.AggregationLevel,
                ExternalId = result.ExternalId,
                Pvalue = result.Pvalue,
                Qvalue = result.Qvalue,
                GlobalQvalue = result.GlobalQvalue,
                FragmentCoverageId = result.FragmentCoverageId
            };
        }

        public int Id { get; set; }

        public AggregationLevel AggregationLevel { get; set; }

        public int ExternalId { get; set; }

        public double Pvalue { get; set; }

        public double Qvalue { get; set; }

        public double GlobalQvalue { get; set; }

        public int FragmentCoverageId { get; set; }
    }

    class QuantHitNh : IQuantHit
    {
        /// <summary>
        /// A static method that wraps around a QuantHit to create a QuantHitNh object
        /// </summary>
        /// <param name="quantHit"></param>
        /// <returns></returns>
        public static QuantHitNh Wrap(QuantHit quantHit)
        {
            return new QuantHitNh()
            {
                NeutralMassId = quantHit.Mass.Id,
                HitType = quantHit.HitType,
                FalseDiscoveryRate = quantHit.FalseDiscoveryRate,
                NegativeLogFalseDiscoveryRate = quantHit.NegativeLogFalseDiscoveryRate,
                Estimate = quantHit.Estimate,
                Lower = quantHit.Lower,
                Upper = quantHit.Upper
            };
        }

        public int Id { get; private set; }

        public int NeutralMassId { get; set; }

        public QuantHitType HitType { get; set; }

        public double FalseDiscoveryRate { get; set; }

        public double NegativeLogFalseDiscoveryRate { get; set; }

        /// <summary>
        /// For estimation of abundance, we use a ratio of the intensities (between light and heavy).
        /// </summary>
        public double Estimate { get; set; }

        public double Lower { get; set; }

        public double Upper { get; set; }
    }

    /// <summary>
    /// A Target is a single observation (otherwise known a odserved charge state; this correlates to
    /// a observed m/z and a retention time)
    /// </summary>
    class TargetNh
    {
        /// <summary>
        /// A static method that wraps around a Target to create a TargetNh object
        /// </summary>
        /// <param name="target"></param>
        /// <param name="processingRunId"></param>
        /// <returns></returns>
        public static TargetNh Wrap(Target target, int processingRunId)
        {
            return new TargetNh()
            {
                Id = target.Id,
                ProcessingRunId = processingRunId,
                Comment = target.Comment,
                Mz = target.Mz,
                FragmentsCount = target.FragmentsCount
            };
        }

        public int Id { get; set; }

        public int ProcessingRunId { get; set; }

        public string Comment { get; set; }

        public double Mz { get; set; }

        /// <summary>
        /// This field is added primarily for Nhibernate to recognize what is going on when the createDB is set to false (readOnly mode)
        /// When createDB is true, the mapping between tables occurs at a lower level
        /// </summary>
        public int FragmentsCount { get; private set; }

        public System.Collections.Generic.ICollection<TargetObservedChargeStateMappingNh> Mappings { get; set; }
    }

    class TargetObservedChargeStateMappingNh
    {
        /// <summary>
        /// A static method that wraps around a Target and a TargetObservedChargeStateMapping to create a TargetObservedChargeStateMappingNh object
        /// </summary>
        /// <param name="target"></param>
        /// <param name="mapping"></param>
        /// <returns></returns>
        public static TargetObservedChargeStateMappingNh Wrap(TargetNh target, TargetObservedChargeStateMapping mapping)
        {
            return new TargetObservedChargeStateMappingNh()
            {
                Target = target,
                SpectrumId = mapping.Spectrum.Id,
                ChargeStateObservationId = mapping.ChargeStateObservation == null ? (int?)null : mapping.ChargeStateObservation.Id,
                NeutralMassId = mapping.NeutralMass == null ? (int?)null : mapping.NeutralMass.Id
            };
        }

        public int Id { get; set; }

        public TargetNh Target { get; set; }

        public int SpectrumId { get; set; }

        public int? ChargeStateObservationId { get; set; }

        public int? NeutralMassId { get; private set; }
    }

    class ModificationRolePair
    {
        public ModificationRolePair(TopDown.Biochemistry.Modification modification, TopDown.Biochemistry.ModificationRole modificationRole)
        {
            Modification = modification;
            ModificationRole = modificationRole;
        }

        public ModificationRolePair()
        { }

        public TopDown.Biochemistry.Modification Modification { get; set; }

        public TopDown.Biochemistry.ModificationRole ModificationRole { get; set; }

        /// <summary>
        /// Reference equality on both members: pairs match only when they hold the same
        /// Modification and ModificationRole objects, unless those types override equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ModificationRolePair)
            {
                ModificationRolePair pair = obj as ModificationRolePair;

                return this.Modification == pair.Modification && this.ModificationRole == pair.ModificationRole;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Throws when either member is null, so a pair built with the parameterless
            // constructor must be filled in before it is hashed.
            return Modification.GetHashCode() ^ ModificationRole.GetHashCode();
        }
    }

    class IonTypeFragmentationMethodPair
    {
        public IonTypeFragmentationMethodPair(IonType ionType, FragmentationMethod fragmentationMethod)
        {
            this.IonType = ionType;
            this.FragmentationMethod = fragmentationMethod;
        }

        /// <summary>
        /// Parameterless constructor for NHibernate materialization.
        /// </summary>
        public IonTypeFragmentationMethodPair()
        {
        }

        public int Id { get; set; }

        public IonType IonType { get; set; }

        public FragmentationMethod FragmentationMethod { get; set; }
    }
}
